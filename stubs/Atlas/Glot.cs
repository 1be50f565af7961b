// Stands in for the atlas SDK's tracking library (Glot): a sent event is appended to tracking.log in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace atlas.Glot
{
    public class Event
    {
        private int m_type;
        private List<string> m_parameters = new List<string>();

        public void SetType(int type)
        {
            m_type = type;
        }

        public void AddParameter(string name, object value)
        {
            m_parameters.Add(name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void Send()
        {
            string line = m_type + " " + string.Join(" ", m_parameters) + "\n";
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "tracking.log"), line);
        }
    }
}
