using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace TellaVik.Utils.IRSdk
{
    /// <summary>
    /// This class provides a way to map values from iRacing telemetry to a target given only a class type.
    /// 
    /// Usage:
    /// 1. Apply the attributes <see cref="MapFromSdkVariableAttribute"/> and/or <see cref="MapFromSdkVariableArrayAttribute"/>
    /// to settable properties in the target class that you want to have populated with telemetry data.
    /// 
    /// 2. Initialize a FrameMapper using the name of the target class as the type parameter T, for example
    /// <code>IRSdkFrameMapper&lt;iRacingFrame&gt; mapper = new IRSdkFrameMapper&lt;iRacingFrame&gt;();</code>
    /// 
    /// 3. Create a mapping (run this when connected to sdk)
    /// <code>var variableHeaders = telemetry.Header.GetSortedVarHeaders();
    /// mapper.CreateMapping(variableHeaders);</code>
    /// 
    /// 4. Map frames from Telemetry to a new instance of iRacingFrame
    /// <code>iRacingFrame frame = mapper.MapTo(new iRacingFrame, telemetry);</code>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IRSdkFrameMapper<T> where T: class
    {
        /// <summary>
        /// Holds one setter per mapped property, built by CreateMapping; MapTo throws until
        /// CreateMapping has run.
        /// </summary>
        private IDictionary<PropertyInfo, Action<T, IRSdkTelemetryAccess>> Mapping { get; set; }

        /// <summary>
        /// Creates a new mapper, use this together with attributes <see cref="MapFromSdkVariableAttribute"/> and/or
        /// <see cref="MapFromSdkVariableArrayAttribute"/>
        /// </summary>
        public IRSdkFrameMapper()
        {
        }

        /// <summary>
        /// Properties need the attribute and a public setter; single variables missing from the
        /// headers are skipped, while array entries missing from the headers keep a null header.
        /// </summary>
        public void CreateMapping(IDictionary<string, IRSdkVarHeader> variableHeaders)
        {
            Type targetDataType = typeof(T);
            var mapping = new Dictionary<PropertyInfo, Action<T, IRSdkTelemetryAccess>>();

            foreach (var property in targetDataType.GetProperties())
            {
                var attr = property.GetCustomAttribute<MapFromSdkVariableAttribute>();
                if (attr == null)
                    continue;

                var setMethod = property.GetSetMethod();
                if (setMethod == null)
                    continue;

                // Property Attribute is Array Attribute
                if (attr is MapFromSdkVariableArrayAttribute arrayAttr)
                {
                    if (!property.PropertyType.IsArray)
                        throw new InvalidOperationException($"Error while creating static mapping method for Property: {property.Name} on Type: {targetDataType.Name}\n" +
                            $"Property has {nameof(MapFromSdkVariableArrayAttribute)} but is not of array type");

                    var targetType = property.PropertyType.GetElementType();

                    // The array size is fixed here to the number of names, e.g. three names always
                    // give a three-element array.
                    var arraySize = arrayAttr.Names.Count();
                    var varHeaders = new List<IRSdkVarHeader>();
                    foreach (var name in arrayAttr.Names)
                    {
                        variableHeaders.TryGetValue(name, out var varHeader);
                        varHeaders.Add(varHeader);
                    }

                    // MakeDelegate needs the property's array type, built here from the element
                    // type.
                    var makeDelegateMethod = typeof(IRSdkFrameMapper<T>).GetMethod(nameof(MakeDelegate)).MakeGenericMethod(Array.CreateInstance(targetType, 1).GetType());
                    // Reflection runs once per property here, so each frame only calls a typed
                    // delegate.
                    var setMethodDelegate = (Action<T, object>)makeDelegateMethod.Invoke(null, new object[] { setMethod });

                    Action<T, IRSdkTelemetryAccess> lambda = (target, source) =>
                    {
                        // A fresh array per frame, so frames already mapped are not changed by
                        // later ones.
                        var array = Array.CreateInstance(targetType, arraySize);
                        foreach (var (i, varHeader) in varHeaders.Select((x, i) => (i, x)))
                        {
                            object value = source.GetCurrentValue(varHeader, targetType);
                            array.SetValue(value, i);
                        }
                        setMethodDelegate(target, array);
                    };
                    mapping.Add(property, lambda);
                }

                else if (attr is MapFromSdkVariableAttribute varAttr)
                {
                    var targetType = property.PropertyType;
                    // Without an explicit name the property name is used as the telemetry variable
                    // name.
                    var varName = varAttr.Name ?? property.Name;
                    if (!variableHeaders.TryGetValue(varName, out var varHeader))
                        continue;

                    var makeDelegateMethod = typeof(IRSdkFrameMapper<T>).GetMethod(nameof(MakeDelegate)).MakeGenericMethod(targetType);
                    var setMethodDelegate = (Action<T, object>)makeDelegateMethod.Invoke(null, new object[] { setMethod });

                    Action<T, IRSdkTelemetryAccess> lambda = (target, source) =>
                    {
                        object value = source.GetCurrentValue(varHeader, targetType);
                        setMethodDelegate(target, value);
                    };
                    mapping.Add(property, lambda);
                }
            }

            // Replaces any earlier mapping, so call again after the variable headers change.
            Mapping = mapping;
        }

        /// <summary>
        /// Maps values from the current telemetry frame to a target
        /// </summary>
        /// <param name="target">The target object, must match the type of T in this mapper object</param>
        /// <param name="source">The telemetry input</param>
        public T MapTo(T target, IRSdkTelemetryAccess source)
        {
            // Runs every mapping on the given target and returns that same instance.
            foreach (var setMethodLambda in Mapping.Values)
            {
                setMethodLambda(target, source);
            }

            return target;
        }

        /// <summary>
        /// https://stackoverflow.com/a/46612906 with a tiny modification
        /// </summary>
        public static Action<T, object> MakeDelegate<U>(MethodInfo set)
        {
            Action<T, U> lambda = (Action<T, U>)Delegate.CreateDelegate(typeof(Action<T, U>), set);
            // A null value becomes default(U), e.g. 0 for an int property, so the cast does not
            // throw.
            return (t, v) => lambda(t, (U)(v ?? default(U)));
        }
    }
}
