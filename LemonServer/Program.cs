/*
 * Hosts a .NET Remoting TCP channel on port 9997, registers RemoteClasses.Server as a singleton
 * well-known service named "Tablet_Server", then gets a proxy to it through the loopback URL and
 * calls StartServer, keeping the returned ID. RegisterRemoteEvents then links the server's three
 * message events to an Events instance, whose routed events call this class's console handlers.
 * Main waits for the 'q' key, then unhooks the events and calls Close. The static fields server,
 * events and ID are set in Main and read by the handlers, so StartServer and GetObject must run
 * before RegisterRemoteEvents.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Activation;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;

namespace LemonServer
{
    class Program
    {
        private static RemoteClasses.Server server;
        private static RemoteClasses.Events events;
        /// <summary>
        /// Holds the value StartServer returned; LogoutHandler compares incoming ids against it.
        /// </summary>
        private static int ID;
        private static TcpChannel serverChannel = null;

        static void Main(string[] args)
        {
            int port = 9997;

            //set up channel
            IDictionary channelProperties = new Hashtable();
            channelProperties["name"] = "Tablet_Server";
            channelProperties["priority"] = "100";
            channelProperties["port"] = port.ToString();

            BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
            // Full is the level .NET Remoting needs to deserialize delegates and object
            // references, which the event subscriptions below send across the channel.
            serverProv.TypeFilterLevel = TypeFilterLevel.Full;

            // Passing null for the client sink provider keeps the channel's default client
            // formatter.
            serverChannel = new TcpChannel(channelProperties, null, serverProv);
            ChannelServices.RegisterChannel(serverChannel, false);

            WellKnownServiceTypeEntry wellKnownServiceTypeEntry = new WellKnownServiceTypeEntry(typeof(RemoteClasses.Server),
                                                                                                "Tablet_Server",
                                                                                                WellKnownObjectMode.Singleton);
            RemotingConfiguration.RegisterWellKnownServiceType(wellKnownServiceTypeEntry);
            // In Singleton mode one server object answers every call; the proxy lets this process
            // use it like any remote client.
            server = (RemoteClasses.Server)System.Activator.GetObject(typeof(RemoteClasses.Server),
                                                                         "tcp://127.0.0.1:" + port + "/Tablet_Server");

            ID = server.StartServer();

            RegisterRemoteEvents();

            Console.WriteLine("Press 'q' to exit");
            char key;
            do
            {
                key = Console.ReadKey(true).KeyChar;
            } while (key != 'q');

            UnregisterRemoteEvents();
            server.Close();
        }


        /// <summary>
        /// Logouts whose id equals ID print nothing; with ID 5, a logout of 5 is skipped and a
        /// logout of 7 prints "Logout: 7".
        /// </summary>
        private static void LogoutHandler(int id)
        {
            if (id == ID)
                return;

            Console.WriteLine("Logout: " + id);
        }


        private static void LoginHandler(int id)
        {
            // The name comes from a further call on the server proxy made while the event is being
            // handled.
            String username = server.GetClientName(id);

            Console.WriteLine("Login: " + id + ": " + username);
        }


        private static void ViewModeChanged(RemoteClasses.ServerViewModes mode)
        {
            Console.WriteLine("View mode changed to: " + mode.ToString());
        }


        /// <summary>
        /// Returns false if any step throws, and subscriptions made before the failing step stay
        /// attached.
        /// </summary>
        private static bool RegisterRemoteEvents()
        {
            try
            {
                events = new RemoteClasses.Events();

                events.RoutedLogin += LoginHandler;
                events.RoutedLogout += LogoutHandler;
                events.RoutedViewModeChanged += new RemoteClasses.Events.RoutedViewModeChangedHandler(ViewModeChanged);
                // The server's events go to the Events object's handlers, which raise the routed
                // events subscribed above.
                server.LoginMessage += new RemoteClasses.Server.TextHandler(events.LoginHandler);
                server.LogoutMessage += new RemoteClasses.Server.TextHandler(events.LogoutHandler);
                server.ViewModeChangedMessage += new RemoteClasses.Server.ViewModeChangedHandler(events.ViewModeChangedHandler);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        private static bool UnregisterRemoteEvents()
        {
            try
            {
                events.RoutedLogin -= LoginHandler;
                events.RoutedLogout -= LogoutHandler;
                // A new delegate instance still removes the earlier one, because delegate removal
                // matches by target and method.
                events.RoutedViewModeChanged -= new RemoteClasses.Events.RoutedViewModeChangedHandler(ViewModeChanged);
                server.LoginMessage -= new RemoteClasses.Server.TextHandler(events.LoginHandler);
                server.LogoutMessage -= new RemoteClasses.Server.TextHandler(events.LogoutHandler);
                server.ViewModeChangedMessage -= new RemoteClasses.Server.ViewModeChangedHandler(events.ViewModeChangedHandler);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
