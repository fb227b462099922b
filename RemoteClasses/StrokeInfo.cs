/*
 * Carries one ink stroke between processes, with its server-assigned ID, owning client ID, erased
 * flag and timestamps. Through ISerializable, the WPF Stroke is wrapped in a one-element
 * StrokeCollection and saved as Ink Serialized Format bytes. The deserialization constructor loads
 * those bytes back into a new Stroke. Time is not written to the stream; on arrival it is rebuilt
 * from the first timestamp, or set to 0 when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Ink;
using System.IO;

namespace RemoteClasses
{
    [Serializable]
    public class StrokeInfo : ISerializable
    {
        private Stroke stroke;
        private int id;
        int clientID;
        bool erased;
        private List<int> timestamps;
        private int time;
        public Stroke Stroke
        {
            get { return stroke; }
            set { stroke = value; }
        }
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public int ClientID
        {
            get { return clientID; }
            set { clientID = value; }
        }
        public bool Erased
        {
            get { return erased; }
            set { erased = value; }
        }
        public List<int> Timestamps
        {
            get { return timestamps; }
            set { timestamps = value; }
        }
        public int Time
        {
            get { return time; }
            set { time = value; }
        }

        protected StrokeInfo(SerializationInfo info, StreamingContext c)
        {
            byte[] strokeByteArray = (byte[])info.GetValue("Stroke", typeof(byte[]));
            MemoryStream ms = new MemoryStream(strokeByteArray);
            // Only the first stroke is kept, matching GetObjectData, which saves exactly one.
            stroke = new StrokeCollection(ms)[0];
            id = info.GetInt32("ID");
            clientID = info.GetInt32("ClientID");
            timestamps = info.GetValue("Timestamps", typeof(List<int>)) as List<int>;

            if (timestamps.Count > 0)
            {
                time = timestamps[0];
            }
            else
            {
                time = 0;
            }

            erased = info.GetBoolean("Erased");
        }

        public StrokeInfo(Stroke stroke, List<int> timestamps)
        {
            this.stroke = stroke;
            this.timestamps = timestamps;
        }

        public StrokeInfo()
        {
            stroke = null;
            timestamps = new List<int>();
        }

        /// <summary>
        /// The copy shares this instance's Stroke and timestamps list rather than copies of them,
        /// so changes made to either through one object show up in the other. Only the scalar
        /// fields are copied, with id replaced by the argument.
        /// </summary>
        public StrokeInfo Clone(int id)
        {
            StrokeInfo result = new StrokeInfo(stroke, timestamps);
            result.id = id;
            result.clientID = clientID;
            result.time = time;
            result.erased = erased;
            return result;
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            MemoryStream ms = new MemoryStream();
            StrokeCollection strokeColl = new StrokeCollection();
            strokeColl.Add(stroke);
            // The second argument turns on compression in StrokeCollection.Save.
            strokeColl.Save(ms, true);
            ms.Flush();
            // MemoryStream.ToArray still works after Close, so reading the bytes after closing is
            // valid.
            ms.Close();
            byte[] strokeByteArray = ms.ToArray();
            info.AddValue("Stroke", strokeByteArray);
            info.AddValue("ID", id);
            info.AddValue("ClientID", clientID);
            info.AddValue("Timestamps", timestamps);
            info.AddValue("Erased", erased);
        }
    }
}
