using System;
using System.Collections.Generic;
using MediaCenter;

namespace SqlMyTunesMC
{
    /// <summary>
    /// One MC file's values of the selected fields, typed as they are exported.
    /// </summary>
    internal class MCTrack
    {
        public readonly Dictionary<string, MCItem> Values;

        /// <summary>
        /// Every track starts from this: each selected field with no value, so a value MC can't
        /// give in the field's type is exported as NULL.
        /// </summary>
        private static Dictionary<string, MCItem> _template = new Dictionary<string, MCItem>();

        public static void RefreshTemplate(List<FieldItem> fields)
        {
            _template = new Dictionary<string, MCItem>(fields.Count);
            foreach (FieldItem field in fields)
            {
                _template[field.Name] = new MCItem(DBNull.Value);
            }
        }

        public MCTrack(int key, IMJFileAutomation file, List<FieldItem> fields)
        {
            Values = new Dictionary<string, MCItem>(_template);
            foreach (FieldItem field in fields)
            {
                try
                {
                    Values[field.Name] = new MCItem(ToValue(file.Get(field.Name, false), field));
                }
                catch (FormatException)
                {
                    // not a value of the field's type; stays NULL
                }
            }
        }

        /// <summary>
        /// Turns MC's unformatted value into the field's type; dates are counted back as the
        /// second pass counts them for MC.
        /// </summary>
        private static object ToValue(string value, FieldItem field)
        {
            if (value == null || value == string.Empty) return DBNull.Value;
            switch (field.Type)
            {
                case FieldTypeEnum.Int:
                    return Convert.ToInt32(double.Parse(value));
                case FieldTypeEnum.Float:
                    return double.Parse(value);
                case FieldTypeEnum.Bit:
                    return double.Parse(value) != 0;
                case FieldTypeEnum.DateTime:
                    switch (field.Name)
                    {
                        case "Date":
                        case "Date Created":
                        case "Date Imported":
                        case "Date Modified":
                        case "Last Played":
                        case "Last Skipped":
                            DateTime utc = MC.BASEDATE.AddSeconds(double.Parse(value));
                            return utc.Add(TimeZone.CurrentTimeZone.GetUtcOffset(utc));
                        default:
                            return App.NULLDATE.AddDays(double.Parse(value));
                    }
                default:
                    return value;
            }
        }
    }
}
