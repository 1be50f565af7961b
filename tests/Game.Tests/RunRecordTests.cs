/*
 * Checks that a RunRecord's counters survive GetSaveString and ParseSave, and that a hand-written
 * save string fills its slots in order.
 */
using System;
using Xunit;

public class RunRecordTests
{
    [Fact]
    public void SaveStringLoadsBackEveryCounter()
    {
        Game.EnableRecord = true;
        try
        {
            // Each counter gets 100 plus its enum value, so the value 3 stores 103 and any two
            // swapped slots would fail the check.
            RunRecord saved = new RunRecord();
            foreach (RecordElement id in Enum.GetValues(typeof(RecordElement)))
                saved.Set(id, 100 + (int)id);

            RunRecord loaded = new RunRecord();
            loaded.ParseSave(saved.GetSaveString());
            foreach (RecordElement id in Enum.GetValues(typeof(RecordElement)))
                Assert.Equal(100 + (int)id, loaded.Get(id));

            // A save keeps its slot order: distance, best distance, ..., medals ninth.
            loaded.ParseSave("5,900,0,0,0,0,0,0,37");
            Assert.Equal(900, loaded.Get(RecordElement.DISTANCE_BEST));
            Assert.Equal(37, loaded.Get(RecordElement.MEDAL));
        }
        finally
        {
            Game.EnableRecord = false;
        }
    }
}
