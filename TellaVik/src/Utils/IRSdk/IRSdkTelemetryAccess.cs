/*
 * Base class for reading IRSdk telemetry. A derived class supplies byte streams and steps through
 * data buffers, while this class parses the main header, the variable headers and the YAML session
 * info from those streams and reads typed values out of the current buffer. Derived classes fill
 * Header, VariableHeaders and SessionInfo in UpdateData and set CurrentDataBuffer in NextBuffer,
 * and value reads depend on both having run first. Header parse failures are rethrown as
 * InvalidOperationException, while a session info parse failure is logged, reported and turned
 * into an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TellaVik.Utils;

using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace TellaVik.Utils.IRSdk
{
    public abstract class IRSdkTelemetryAccess
    {
        #region Members / Properties

        public IRSdkHeader Header { get; protected set; }
        public IDictionary<string, IRSdkVarHeader> VariableHeaders { get; protected set; }
        public IDictionary<string, object> SessionInfo { get; protected set; }
        public abstract DateTime LastUpdate { get; protected set; }
        public abstract bool IsNewDataAvailable { get; protected set; }
        public abstract byte[] CurrentDataBuffer { get; protected set; }
        public abstract int CurrentBufferNumber { get; protected set; }
        public abstract bool IsNullBuffer { get; protected set; }

        #endregion

        #region Abstract functions

        protected abstract Stream CreateViewStream(int pos, int size);
        public abstract void UpdateData();
        public abstract void ReadBuffers();
        public abstract bool NextBuffer();

        #endregion

        #region Event Management

        public event EventHandler<int> SessionDataUpdated;

        #endregion

        #region Static Functions

        protected Stream CreateViewStream() { return CreateViewStream(0, 0); }

        public static IRSdkHeader ReadHeader(Stream byteStream)
        {
            try
            {
                // The BinaryReader is not disposed, so the stream stays open for the caller's
                // using block; exactly the marshalled size of IRSdkHeader is read from the current
                // position.
                return (new BinaryReader(byteStream))
                    .ReadBytes(Marshal.SizeOf<IRSdkHeader>())
                    .ByteArrayToStructure<IRSdkHeader>();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                throw new InvalidOperationException("Failed to read header from shared memory - see inner exception", ex);
            }
        }

        public static IDictionary<string, IRSdkVarHeader> ReadVariableHeaders(Stream byteStream)
        {
            int headerSize = Marshal.SizeOf<IRSdkVarHeader>();
            List<IRSdkVarHeader> rawHeaders = new List<IRSdkVarHeader>();
            // Integer division gives the number of whole headers in the stream; a trailing partial
            // header is ignored.
            var fileSize = byteStream.Length / headerSize;

            try
            {
                var binReader = new BinaryReader(byteStream);

                for (int i = 0; i < fileSize; i++)
                {
                    IRSdkVarHeader header = binReader.ReadBytes(headerSize).ByteArrayToStructure<IRSdkVarHeader>();

                    // A header with a blank name is logged but still kept.
                    if (string.IsNullOrWhiteSpace(header.name))
                    {
                        DravevioLogger.Error($"Empty header in variable header space at position {i}");
                    }

                    rawHeaders.Add(header);
                }

                // ToDictionary throws ArgumentException for a repeated name, such as two blank
                // ones, and ArgumentNullException for a null name; the handler below wraps both as
                // InvalidOperationException.
                return rawHeaders.ToDictionary(x => x.name, x => x);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                throw new InvalidOperationException("Failed to read var headers from bytes - see inner exception", ex);
            }
        }

        public static IDictionary<string, object> ReadSessionInfo(Stream byteStream)
        {
            // ISO-8859-1 maps every byte to one character, so any byte sequence decodes; disposing
            // the reader also disposes the stream.
            using(var reader = new StreamReader(byteStream, System.Text.Encoding.GetEncoding("ISO-8859-1")))
            {
                string text = reader.ReadToEnd();

                try
                {
                    YamlParser parser = new YamlParser();
                    return parser.Parse(text);
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException from the parser is handled: the message is
                    // logged, the raw YAML is attached to a tracked error report, and execution
                    // falls through to return an empty dictionary.
                    DravevioLogger.Error("Failed to Read session info from yaml data: " + ex.Message);
                    ErrorAttachmentLog attachment = ErrorAttachmentLog.AttachmentWithText(text, "YamlString");
                    Crashes.TrackError(ex, null, attachment);
                }
            }

            return new Dictionary<string, object>();
        }

        #endregion
        #region Member Functions

        public T GetCurrentValue<T>(string variableName)
        {
            var value = GetCurrentValue(variableName, typeof(T));

            // A null result, from an unknown name or a missing buffer, becomes default(T), so a
            // missing float reads as 0 and a missing nullable as null.
            if(value == null)
            {
                value = default(T);
            }

            return (T)value;
        }

        public T GetCurrentValue<T>(IRSdkVarHeader variableHeader)
        {
            var value = GetCurrentValue(variableHeader, typeof(T));

            if(value == null)
            {
                value = default(T);
            }

            return (T)value;
        }

        public virtual object GetCurrentValue(IRSdkVarHeader variableHeader, Type targetType)
        {
            if (CurrentDataBuffer == null || variableHeader.name == null)
            {
                return null;
            }

            try
            {
                // The header's type decides how bytes at its offset are read: one byte for Char
                // and Bool, where only the value 1 counts as true, four for Int, BitField and
                // Float, and eight for Double.
                object data = ((IRSdkVarTypes)variableHeader.type) switch
                {
                    IRSdkVarTypes.Char => (char)CurrentDataBuffer[variableHeader.offset],
                    IRSdkVarTypes.Bool => CurrentDataBuffer[variableHeader.offset] == 1,
                    IRSdkVarTypes.Int => BitConverter.ToInt32(CurrentDataBuffer, variableHeader.offset),
                    IRSdkVarTypes.BitField => BitConverter.ToInt32(CurrentDataBuffer, variableHeader.offset),
                    IRSdkVarTypes.Float => BitConverter.ToSingle(CurrentDataBuffer, variableHeader.offset),
                    IRSdkVarTypes.Double => BitConverter.ToDouble(CurrentDataBuffer, variableHeader.offset),
                    _ => throw new InvalidOperationException($"Could not read data from IRSdk variable named {variableHeader.name} - Unknown data type {(IRSdkVarTypes)variableHeader.type}"),
                };
                // A nullable target such as float? is converted to its underlying type; the boxed
                // result then unboxes into the nullable.
                var underlyingTargetType = Nullable.GetUnderlyingType(targetType);

                if(underlyingTargetType != null)
                {
                    targetType = underlyingTargetType;
                }

                if(targetType == typeof(TimeSpan))
                {
                    // Values for TimeSpan targets are taken as seconds, so a float 83.5 becomes 1
                    // minute 23.5 seconds.
                    return TimeSpan.FromSeconds(Convert.ToDouble(data));
                }

                if(targetType.IsEnum)
                {
                    // The unboxing cast needs an Int or BitField value; a Float or Double variable
                    // throws InvalidCastException here, which the handler below rewraps.
                    return Enum.ToObject(targetType, (int)data);
                }

                return Convert.ChangeType(data, targetType);
            }
            catch (InvalidOperationException)
            {
                // Rethrown unchanged so the unknown-type error is not wrapped a second time.
                throw;
            }
            catch(Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                throw new InvalidOperationException($"Could not read data from IRSdk variable named {variableHeader.name} - See inner exception", ex);
            }
        }

        public virtual object GetCurrentValue(string variableName, Type targetType)
        {
            // VariableHeaders must already be loaded; an unknown name yields null rather than an
            // exception.
            if (!VariableHeaders.TryGetValue(variableName, out IRSdkVarHeader variableHeader))
            {
                return null;
            }

            return GetCurrentValue(variableHeader, targetType);
        }

        protected virtual void OnSessionDataUpdated(int version)
        {
            SessionDataUpdated?.Invoke(this, version);
        }

        #endregion
    }
}
