/*
 * Tests the Server class in-process, without remoting. Each test builds a fresh Server, subscribes
 * lists or counters to its events, calls its methods and compares the recorded events and the
 * returned StrokeInfo objects with the expected ones. Unknown ids such as 99 check the null or
 * no-op results, and NewStroke is shared with StrokeInfoTests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Ink;
using System.Windows.Input;
using RemoteClasses;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Each call builds a new Stroke with the points (1,2) and (3.5,4); the timestamps are
        /// copied into a new list, which is empty when none are given.
        /// </summary>
        internal static StrokeInfo NewStroke(params int[] timestamps)
        {
            StylusPointCollection points = new StylusPointCollection { new StylusPoint(1, 2), new StylusPoint(3.5, 4) };
            return new StrokeInfo(new Stroke(points), new List<int>(timestamps));
        }

        [Fact]
        public void LoginGivesANewNameTheNextIdAndAKnownNameItsOwnIdAgain()
        {
            Server server = new Server();
            List<int> logins = new List<int>();
            server.LoginMessage += id => logins.Add(id);

            int alice = server.Login("alice");
            int bob = server.Login("bob");
            // Logging alice out first shows that inactive clients leave GetClientIDs and that a
            // known name gets its id back even while inactive.
            server.Logout(alice, false);
            Assert.Equal(new List<int> { bob }, server.GetClientIDs());

            Assert.Equal(alice, server.Login("alice"));
            // Ids for new names are handed out in order, so bob's id is alice's plus one.
            Assert.Equal(alice + 1, bob);
            // The second login of alice raises LoginMessage again with the same id, giving three
            // events.
            Assert.Equal(new List<int> { alice, bob, alice }, logins);
            Assert.Equal(new List<int> { alice, bob }, server.GetClientIDs());
            Assert.Equal("bob", server.GetClientName(bob));
            Assert.Null(server.GetClientName(99));
            // A null lifetime service gives the remoted Server an infinite lease in .NET Remoting.
            Assert.Null(server.InitializeLifetimeService());
        }

        [Fact]
        public void LogoutOfAClientMakesItInactiveAndTheServersLogoutClosesAll()
        {
            Server server = new Server();
            List<int> logouts = new List<int>();
            int closed = 0;
            server.LogoutMessage += id => logouts.Add(id);
            server.CloseMessage += () => closed++;
            int alice = server.Login("alice");
            int bob = server.Login("bob");

            server.Logout(alice, false);
            // An unknown id still raises LogoutMessage with that id but changes no client, so
            // NumClients stays 1.
            server.Logout(99, false);
            Assert.Equal(new List<int> { alice, 99 }, logouts);
            Assert.Equal(new List<int> { bob }, server.GetClientIDs());
            Assert.Equal(1, server.NumClients);
            Assert.Equal(0, closed);

            // Passing the id from StartServer with true closes the whole server: every client is
            // removed and CloseMessage fires once.
            server.Logout(server.StartServer(), true);
            Assert.Empty(server.GetAllClients());
            Assert.Equal(0, server.NumClients);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void AddStrokeNumbersTheStrokeAndKeepsItInTheClientsLayer()
        {
            Server server = new Server();
            List<StrokeInfo> added = new List<StrokeInfo>();
            server.StrokeAddedMessage += si => added.Add(si);
            int alice = server.Login("alice");
            int bob = server.Login("bob");

            StrokeInfo first = server.AddStroke(alice, NewStroke());
            StrokeInfo second = server.AddStroke(bob, NewStroke());

            Assert.Equal(first.Id + 1, second.Id);
            Assert.Equal(bob, second.ClientID);
            // The returned StrokeInfo is the same instance stored in the owner's layer, keyed by
            // its stroke id.
            Assert.Same(second, server.GetLayer(bob)[second.Id]);
            // Alice's layer holds only her own stroke, not bob's.
            Assert.Single(server.GetLayer(alice));
            Assert.Equal(new List<StrokeInfo> { first, second }, added);
            Assert.Null(server.AddStroke(99, NewStroke()));

            server = new Server();
            int[] ids = new int[200];
            // 200 logins and adds run on parallel threads; the distinct ids and the client count
            // show that neither stroke ids nor clients are lost or repeated.
            Parallel.For(0, ids.Length, i => ids[i] = server.AddStroke(server.Login("user" + i), NewStroke()).Id);
            Assert.Equal(ids.Length, ids.Distinct().Count());
            Assert.Equal(ids.Length, server.NumClients);
        }

        [Fact]
        public void TempStrokeIsSentUnderTheNegatedClientIdAndNotKept()
        {
            Server server = new Server();
            List<StrokeInfo> added = new List<StrokeInfo>();
            server.StrokeAddedMessage += si => added.Add(si);
            server.Login("alice");
            int bob = server.Login("bob");

            StrokeInfo temp = server.SetTempStroke(bob, NewStroke());

            // The stroke id is the client id negated; if bob's id were 3 it would be -3.
            Assert.Equal(-bob, temp.Id);
            Assert.Equal(bob, temp.ClientID);
            Assert.Equal(new List<StrokeInfo> { temp }, added);
            // The temp stroke is announced through StrokeAddedMessage but not stored in the layer.
            Assert.Empty(server.GetLayer(bob));
            Assert.Null(server.SetTempStroke(99, NewStroke()));
        }

        [Fact]
        public void EraseStrokeKeepsAnErasedCloneUnderANewId()
        {
            Server server = new Server();
            List<StrokeInfo> erased = new List<StrokeInfo>();
            server.StrokeErasedMessage += (original, clone) => { erased.Add(original); erased.Add(clone); };
            int alice = server.Login("alice");
            StrokeInfo stroke = server.AddStroke(alice, NewStroke(7));

            StrokeInfo result = server.EraseStroke(alice, stroke.Id);

            // The clone gets a fresh id and Erased set while the original instance stays unerased,
            // so subscribers see both states.
            Assert.NotEqual(stroke.Id, result.Id);
            Assert.True(result.Erased);
            Assert.False(stroke.Erased);
            Assert.Equal(alice, result.ClientID);
            // The erased clone is kept in the layer under its new id.
            Assert.Same(result, server.GetLayer(alice)[result.Id]);
            Assert.Equal(new List<StrokeInfo> { stroke, result }, erased);
            // An unknown stroke id gives null.
            Assert.Null(server.EraseStroke(alice, 99));
        }

        [Fact]
        public void ViewModeClearsEveryLayerAndIsAnnounced()
        {
            Server server = new Server();
            List<ServerViewModes> modes = new List<ServerViewModes>();
            server.ViewModeChangedMessage += mode => modes.Add(mode);
            int alice = server.Login("alice");
            int bob = server.Login("bob");
            server.AddStroke(alice, NewStroke());
            server.AddStroke(bob, NewStroke());

            // Setting a view mode empties every client's layer and announces the new mode once.
            server.ViewMode = ServerViewModes.DemonstrationViewAll;

            Assert.Empty(server.GetLayer(alice));
            Assert.Empty(server.GetLayer(bob));
            Assert.Equal(new List<ServerViewModes> { ServerViewModes.DemonstrationViewAll }, modes);
        }

        [Fact]
        public void BackgroundIsAnnouncedAndKeptAndCloseClearsTheClients()
        {
            Server server = new Server();
            object[] background = null;
            int closed = 0;
            server.BackgroundChangedMessage += (id, name, data) => background = new object[] { id, name, data };
            server.CloseMessage += () => closed++;
            int alice = server.Login("alice");
            byte[] bytes = { 1, 2, 3 };

            server.ChangeBackground(alice, "board.png", bytes);
            server.Close();

            // The event passes the client id, the name and the same byte array, while
            // GetBackground returns only the name.
            Assert.Equal(new object[] { alice, "board.png", bytes }, background);
            Assert.Equal("board.png", server.GetBackground());
            // Close removes every client and raises CloseMessage once.
            Assert.Empty(server.GetAllClients());
            Assert.Equal(1, closed);
        }

        [Fact]
        public void EventsRelayTheServersEventsToTheirRoutedHandlers()
        {
            Server server = new Server();
            Events events = new Events();
            // The Server's delegate types wrap the Events handler methods, which re-raise each
            // call on the matching Routed event.
            server.StrokeAddedMessage += new Server.DataHandler(events.StrokeAddedHandler);
            server.StrokeErasedMessage += new Server.DataHandler2(events.StrokeErasedHandler);
            server.BackgroundChangedMessage += new Server.BackgroundChangedHandler(events.BackgroundChangedHandler);
            List<object> routed = new List<object>();
            events.RoutedStrokeAdded += si => routed.Add(si);
            events.RoutedStrokeErased += (original, clone) => { routed.Add(original); routed.Add(clone); };
            events.RoutedBackgroundChanged += (id, name, data) => routed.Add(name);
            int alice = server.Login("alice");

            StrokeInfo stroke = server.AddStroke(alice, NewStroke());
            StrokeInfo erased = server.EraseStroke(alice, stroke.Id);
            server.ChangeBackground(alice, "board.png", new byte[0]);

            // The stroke appears twice because the routed erase passes the original before the
            // clone.
            Assert.Equal(new List<object> { stroke, stroke, erased, "board.png" }, routed);
        }
    }
}
