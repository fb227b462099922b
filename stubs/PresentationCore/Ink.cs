// Stand-in for WPF's ink types (PresentationCore), for machines without WPF such as Mono on Linux.
// It holds only what Back end calls, and saves strokes in its own simple format, not in ISF.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace System.Windows.Input
{
    public struct StylusPoint
    {
        public StylusPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StylusPointCollection : Collection<StylusPoint>
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
        public Stroke(StylusPointCollection stylusPoints)
        {
            StylusPoints = stylusPoints;
        }

        public StylusPointCollection StylusPoints { get; private set; }
    }

    public class StrokeCollection : Collection<Stroke>
    {
        public StrokeCollection()
        {
        }

        // Reads strokes written by Save.
        public StrokeCollection(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            for (int strokeCount = reader.ReadInt32(); strokeCount > 0; strokeCount--)
            {
                StylusPointCollection points = new StylusPointCollection();
                for (int pointCount = reader.ReadInt32(); pointCount > 0; pointCount--)
                {
                    points.Add(new StylusPoint(reader.ReadDouble(), reader.ReadDouble()));
                }
                Add(new Stroke(points));
            }
        }

        // Writes every stroke's points; compress is accepted and ignored.
        public void Save(Stream stream, bool compress)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Count);
            foreach (Stroke stroke in this)
            {
                writer.Write(stroke.StylusPoints.Count);
                foreach (StylusPoint point in stroke.StylusPoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
            }
            writer.Flush();
        }
    }
}
