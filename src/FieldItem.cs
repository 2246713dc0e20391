/*
 * Plain data record whose defaults are unselected, NULL allowed and length one.
 */
using System;

namespace SqlMyTunesMC
{
    internal class FieldItem
    {
        public string Name;
        public FieldTypeEnum Type;
        public bool Selected = false;
        public bool AllowNULL = true;
        public int Length = 1;
    }
}
