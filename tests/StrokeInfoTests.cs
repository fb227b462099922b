/*
 * Checks that StrokeInfo and StrokeInfoCollection survive BinaryFormatter serialization and that
 * the collection's index, client id then stroke id, stays in step with its flat lists. RoundTrip
 * serializes to a memory stream, rewinds and deserializes into a new object, and Points flattens a
 * stroke to an x,y array so strokes can be compared by value.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Ink;
using RemoteClasses;
using SDI;
using Xunit;

namespace Tests
{
    public class StrokeInfoTests
    {
        private static double[] Points(Stroke stroke)
        {
            // The points (1,2) and (3.5,4) become [1, 2, 3.5, 4].
            return stroke.StylusPoints.SelectMany(p => new[] { p.X, p.Y }).ToArray();
        }

        private static T RoundTrip<T>(T value)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            // Without rewinding, Deserialize would start reading at the end of the stream.
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void StrokeInfoCrossesTheWireWithItsPointsIdsAndTimestamps()
        {
            StrokeInfo sent = ServerTests.NewStroke(40, 55);
            sent.Id = 3;
            sent.ClientID = 2;
            sent.Erased = true;

            StrokeInfo received = RoundTrip(sent);

            // The received Stroke is a new object, so it is compared by its point values.
            Assert.Equal(new[] { 1, 2, 3.5, 4 }, Points(received.Stroke));
            Assert.Equal(3, received.Id);
            Assert.Equal(2, received.ClientID);
            Assert.True(received.Erased);
            Assert.Equal(new[] { 40, 55 }, received.Timestamps);
            // Time is the first timestamp, 40 here, and 0 when there are no timestamps.
            Assert.Equal(40, received.Time);
            Assert.Equal(0, RoundTrip(ServerTests.NewStroke()).Time);
        }

        [Fact]
        public void CollectionAddsFindsAndRemovesStrokesByClientIdOrStroke()
        {
            StrokeInfoCollection collection = new StrokeInfoCollection();
            StrokeInfo[] strokes = Enumerable.Range(0, 4).Select(id => { StrokeInfo si = ServerTests.NewStroke(); si.Id = id; return si; }).ToArray();
            collection.Add(1, strokes[0]);
            collection.Add(1, strokes[1]);
            collection.Add(2, strokes[2]);
            collection.Add(2, strokes[3]);

            Assert.True(collection.Contains(2));
            // Both ids must match: stroke 2 was added under client 2, so removing it under client
            // 1 fails.
            Assert.False(collection.Remove(1, 2));
            Assert.True(collection.Remove(2, 2));
            // Contains takes a stroke id: it is false now even though client 2 still holds stroke
            // 3.
            Assert.False(collection.Contains(2));
            // The one-argument Remove takes a stroke id and removes only stroke 1, since stroke 0
            // is still found by its Stroke on the next line.
            Assert.True(collection.Remove(1));
            Assert.False(collection.Remove(1));
            Assert.True(collection.Remove(strokes[0].Stroke));
            Assert.False(collection.Remove(strokes[0].Stroke));
            // Only stroke 3 is left, both as StrokeInfo and as Stroke.
            Assert.Equal(new[] { strokes[3] }, collection.StrokeInfos);
            Assert.Equal(new[] { strokes[3].Stroke }, collection.Strokes);

            collection.Clear();
            Assert.False(collection.Contains(3));
            Assert.Empty(collection.Strokes);
        }

        [Fact]
        public void CollectionSavedToAStreamLoadsBackAndRefusesOtherTypes()
        {
            StrokeInfoCollection saved = new StrokeInfoCollection();
            StrokeInfo stroke = ServerTests.NewStroke(9);
            stroke.Id = 5;
            saved.Add(2, stroke);
            MemoryStream stream = new MemoryStream();
            saved.Serialize(stream);
            stream.Position = 0;

            StrokeInfoCollection loaded = new StrokeInfoCollection();
            loaded.Add(1, ServerTests.NewStroke());
            // Loading replaces the existing content, so the stroke added under client 1 is gone.
            loaded.Deserialize(stream);

            // The table is indexed by client id, then stroke id.
            StrokeInfo read = loaded.StrokeInfoTable[2][5];
            Assert.Equal(new[] { 5 }, loaded.StrokeInfos.Select(si => si.Id));
            // The flat Strokes list holds the same Stroke object as the table entry.
            Assert.Same(read.Stroke, loaded.Strokes.Single());
            Assert.Equal(Points(stroke.Stroke), Points(read.Stroke));
            Assert.Equal(new[] { 9 }, read.Timestamps);

            stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new ArrayList());
            stream.Position = 0;
            // A stream holding any type other than the collection's own, whether an ArrayList or a
            // generic list, throws SerializationException.
            Assert.Throws<SerializationException>(() => new StrokeInfoCollection().Deserialize(stream));

            stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new List<string> { "board" });
            stream.Position = 0;
            Assert.Throws<SerializationException>(() => new StrokeInfoCollection().Deserialize(stream));
        }
    }
}
