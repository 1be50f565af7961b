/*
 * Supplies section names from the database's segment pool. Next passes the selector's current type
 * to SegmentData, and advances the selector only when SegmentData asks for it.
 */
using System;

using UnityEngine;

public class DBGenerator : SectionGenerator
{
    private SegmentData segmentData;
    private SegmentTypeSelector typeSelector;

    public override void Init(SectionGeneratorDef def)
    {
        BadassDatabase dataBase = BadassDatabase.Instance;
        dataBase.QuerySegment(out segmentData);
        dataBase.QuerySegmentTypeSelector(out typeSelector);
    }

    public override string Next(out Action startCallback)
    {
        int type = typeSelector.GetCurrentType();
        bool needIncreaseType;
        var res = segmentData.Next(type, out needIncreaseType, out startCallback);
        if (needIncreaseType)
        {
            typeSelector.GoNextType();
        }
        return res;
    }

    public override void Reset()
    {
        segmentData.Reset();
        // This must run after segmentData.Reset, which chooses the experience level whose valid
        // types are read here.
        typeSelector.PickFrom(segmentData.GetValidSegmentType());

    }
}
