/*
 * Attributes naming the IRSdk variable a member maps from: the base form takes one optional name,
 * left null by the parameterless constructor, and the array form takes several names and rejects a
 * null array.
 */
using System;
using System.Collections.Generic;

namespace TellaVik.Utils.IRSdk
{
    public class MapFromSdkVariableArrayAttribute : MapFromSdkVariableAttribute
    {
        public IEnumerable<string> Names { get; }

        public MapFromSdkVariableArrayAttribute(params string[] names)
        {
            if (names == null)
                throw new ArgumentNullException("names");
            Names = names;
        }
    }

    public class MapFromSdkVariableAttribute : Attribute
    {
        public string Name { get; }

        public MapFromSdkVariableAttribute()
        {
            this.Name = null;
        }

        public MapFromSdkVariableAttribute(string name) => this.Name = name;
    }
}
