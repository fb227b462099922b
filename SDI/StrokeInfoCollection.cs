/*
 * Keeps a local copy of the drawing in three views: a table from client ID to that client's
 * strokes keyed by stroke ID, a flat StrokeCollection of the ink strokes, and a flat list of the
 * StrokeInfo wrappers. Add and the Remove overloads update all three together. Serialize writes
 * only the table. Deserialize reads a table back through a binder that limits which types may be
 * created, then rebuilds both flat views from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using RemoteClasses;
using System.IO;
using System.Diagnostics;

namespace SDI
{
    public class StrokeInfoCollection
    {
        /// <summary>
        /// The outer key is client ID and the inner key is stroke ID. The same stroke ID may sit
        /// under two clients; Contains and the ID-only Remove then act on the first client found.
        /// </summary>
        private Dictionary<int, Dictionary<int, StrokeInfo>> strokeInfoTable;
        private StrokeCollection strokes;
        private List<StrokeInfo> strokeInfos;

        public Dictionary<int, Dictionary<int, StrokeInfo>> StrokeInfoTable
        {
            get { return strokeInfoTable; }
        }

        public StrokeCollection Strokes
        {
            get { return strokes; }
        }

        public List<StrokeInfo> StrokeInfos
        {
            get { return strokeInfos; }
            set { strokeInfos = value; }
        }

        public StrokeInfoCollection()
        {
            strokeInfoTable = new Dictionary<int, Dictionary<int, StrokeInfo>>();
            strokes = new StrokeCollection();
            strokeInfos = new List<StrokeInfo>();
        }

        public void Add(int clientID, StrokeInfo si)
        {
            if (!strokeInfoTable.ContainsKey(clientID))
            {
                strokeInfoTable[clientID] = new Dictionary<int, StrokeInfo>();
            }

            // A stroke ID already present for this client makes Dictionary.Add throw before the
            // flat views are touched, so a duplicate leaves all three views unchanged.
            strokeInfoTable[clientID].Add(si.Id, si);
            strokes.Add(si.Stroke);
            strokeInfos.Add(si);
        }

        public bool Contains(int strokeID)
        {
            foreach (var entry in strokeInfoTable.Values)
            {
                if (entry.ContainsKey(strokeID))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Remove(int clientId, int strokeId)
        {
            if (!strokeInfoTable.ContainsKey(clientId))
            {
                return false;
            }

            var dictEntry = strokeInfoTable[clientId];

            if (dictEntry.ContainsKey(strokeId))
            {
                strokes.Remove(dictEntry[strokeId].Stroke);
                strokeInfos.Remove(dictEntry[strokeId]);
                // The table entry is removed last because the two lines above still look it up.
                dictEntry.Remove(strokeId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches clients in the table's enumeration order and removes only the first match.
        /// </summary>
        public bool Remove(int strokeId)
        {
            foreach (var entry in strokeInfoTable.Values)
            {
                if (entry.ContainsKey(strokeId))
                {
                    strokes.Remove(entry[strokeId].Stroke);
                    strokeInfos.Remove(entry[strokeId]);
                    entry.Remove(strokeId);
                    return true;
                }
            }

            return false;
        }

        public bool Remove(Stroke stroke)
        {
            foreach (var dict in strokeInfoTable.Values)
            {
                foreach (var val in dict.Values)
                {
                    if (stroke == val.Stroke)
                    {
                        strokes.Remove(stroke);
                        strokeInfos.Remove(val);
                        // Removing from dict while enumerating its Values works here only because
                        // the method returns right away. Continuing the loop would make the
                        // enumerator throw InvalidOperationException.
                        dict.Remove(val.Id);
                        return true;
                    }
                }
            }

            return false;
        }

        public void Clear()
        {
            strokeInfoTable.Clear();
            strokes.Clear();
            strokeInfos.Clear();
        }

        public void Serialize(Stream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                formatter.Serialize(stream, strokeInfoTable);
            }
            catch (System.Runtime.Serialization.SerializationException exc)
            {
                Trace.WriteLine("Failed to serialize. Reason: " + exc.Message);
                throw;
            }
        }

        public void Deserialize(Stream stream)
        {

            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new StrokeInfoBinder();

                // The table is replaced by a new object, so a dictionary obtained earlier from
                // StrokeInfoTable no longer reflects this collection. If Deserialize throws, this
                // assignment doesn't happen and the old contents remain.
                strokeInfoTable = (Dictionary<int, Dictionary<int, StrokeInfo>>)formatter.Deserialize(stream);
                strokes.Clear();
                strokeInfos.Clear();

                // The flat views follow dictionary enumeration, grouped by client, which may
                // differ from the order the strokes were first added.
                foreach (var dict in strokeInfoTable.Values)
                {
                    foreach (var val in dict.Values)
                    {
                        strokes.Add(val.Stroke);
                        strokeInfos.Add(val);
                    }
                }
            }
            catch (System.Runtime.Serialization.SerializationException exc)
            {
                Trace.WriteLine("Failed to deserialize. Reason: " + exc.Message);
                throw;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Failed to deserialize. Reason: " + exc.Message);
                throw;
            }
        }

        // Only the stroke table's own types may be read back from a stream.
        private sealed class StrokeInfoBinder : SerializationBinder
        {
            /// <summary>
            /// Returning null lets the formatter load the named type itself. Throwing stops
            /// deserialization, and Deserialize then traces and rethrows the exception.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(StrokeInfo).FullName)
                {
                    return null;
                }

                // Accepts a corelib generic collection only if each of its type arguments passes
                // IsTableType. Dictionary<int, Dictionary<int, StrokeInfo>> passes, since its
                // arguments are int and a corelib Dictionary<int, StrokeInfo>. StrokeInfo's own
                // List<int> passes the same way. A name that Type.GetType can't resolve gives null
                // and falls through to the throw.
                if (assemblyName != null && assemblyName.StartsWith("mscorlib", StringComparison.Ordinal)
                    && typeName != null && typeName.StartsWith("System.Collections.Generic.", StringComparison.Ordinal)
                    && Type.GetType(typeName + ", " + assemblyName, false)?.GetGenericArguments().All(IsTableType) == true)
                {
                    return null;
                }

                throw new SerializationException("Type not allowed: " + typeName);
            }

            // A generic collection's type arguments must be the table's own types too.
            private static bool IsTableType(Type type)
            {
                // Recurses through nested generic collections until it reaches int or StrokeInfo.
                // A corelib System.Collections.Generic type with no type arguments passes, because
                // All is true for an empty sequence.
                return type == typeof(int) || type == typeof(StrokeInfo)
                    || (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"
                        && type.GetGenericArguments().All(IsTableType));
            }
        }
    }
}
