/*
 * Runs the shared drawing session that remote clients call into. Login hands out client IDs, and
 * AddStroke, SetTempStroke and EraseStroke record and number strokes per client. Changes are
 * broadcast through the events. Clients live in a concurrent dictionary keyed by ID and are never
 * removed one at a time: Logout only marks a record inactive, so a later Login with the same name
 * reuses its ID and layer. Client and stroke IDs come from Interlocked counters, so concurrent
 * remoting calls get distinct numbers. Setting ViewMode wipes every client's recorded strokes, and
 * closing the server drops all client records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace RemoteClasses
{
    public class Server : MarshalByRefObject
    {
        public delegate void TextHandler(int id);
        public delegate void EventHandler();
        public delegate void DataHandler(StrokeInfo val);
        public delegate void DataHandler2(StrokeInfo val, StrokeInfo val2);
        public delegate void ViewModeChangedHandler(ServerViewModes mode);
        public delegate void BackgroundChangedHandler(int clientID, string filename, byte[] data);

        public event TextHandler LoginMessage;
        public event TextHandler LogoutMessage;
        public event EventHandler CloseMessage;
        public event DataHandler StrokeAddedMessage;
        public event DataHandler2 StrokeErasedMessage;
        public event ViewModeChangedHandler ViewModeChangedMessage;
        public event BackgroundChangedHandler BackgroundChangedMessage;

        /// <summary>
        /// Records stay here with Active false after logout, so clients.Count can exceed
        /// activeClients.
        /// </summary>
        private ConcurrentDictionary<int, Client> clients = new ConcurrentDictionary<int, Client>();
        private int nextClientID = 1;
        /// <summary>
        /// Shared by AddStroke and EraseStroke, so an erased copy never reuses an ID given to an
        /// added stroke.
        /// </summary>
        private int nextID = 0;
        /// <summary>
        /// Number of clients with Active true. Login and Logout update it through Interlocked
        /// calls, and a server shutdown resets it to 0.
        /// </summary>
        private int activeClients = 0;

        private ServerViewModes viewMode;

        /// <summary>
        /// Only the file name is kept. The image bytes passed to ChangeBackground are broadcast but
        /// not stored, so GetBackground returns just the name.
        /// </summary>
        private string background;

        public ServerViewModes ViewMode
        {
            get { return viewMode; }
            set 
            { 
                viewMode = value;
                // Every layer is emptied before subscribers hear of the new mode, so strokes drawn
                // under the old mode are gone from the server's record.
                foreach (Client cli in clients.Values)
                {
                    cli.Layer.Clear();
                }
                if (ViewModeChangedMessage != null)
                {
                    ViewModeChangedMessage(viewMode);
                }
            }
        }

        //METODE
        public Server()
        {
        }

        //the published singleton lives as long as the server, not for a default lease
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool Ping()
        {
            return true;
        }

        public int StartServer()
        {
            return 0;
        }

        public int Login(string name)
        {
            // Names are compared exactly, so a returning user with the same name gets their old ID
            // and strokes back instead of a new record.
            foreach (Client c in clients.Values){
                if (c.Name == name)
                {
                    // Only an inactive record bumps the counter, so logging in twice under one
                    // name doesn't count the user twice.
                    if (!c.Active)
                    {
                        Interlocked.Increment(ref activeClients);
                    }
                    c.Active = true;
                    if (LoginMessage != null)
                    {
                        LoginMessage(c.ID);                        
                    }
                    return c.ID;
                }
            }
            Interlocked.Increment(ref activeClients);
            // Increment returns the new value, so subtracting 1 gives the value before it. With
            // nextClientID at 1, this client gets ID 1 and the counter moves to 2.
            Client cli = new Client(Interlocked.Increment(ref nextClientID) - 1, name);
            clients.TryAdd(cli.ID, cli);            
            if (LoginMessage != null)
            {
                LoginMessage(cli.ID);
            }
            Trace.WriteLine("NUM CLIENTS: "+ clients.Count + " " + activeClients);
            return cli.ID;
        }

        public void Logout(int id, bool isServer)
        {
            try
            {

                if (LogoutMessage != null)
                {
                    LogoutMessage(id);
                }

                // isServer tears down the whole session: every client record is dropped and
                // CloseMessage fires, after LogoutMessage has already been raised for id.
                if (isServer)
                {
                    clients.Clear();
                    activeClients = 0;

                    if (CloseMessage != null)
                    {
                        CloseMessage();
                    }
                }
                else
                {
                    // An id with no record throws KeyNotFoundException here. The catch below
                    // traces it, and the counter is left unchanged.
                    clients[id].Active = false;
                    Interlocked.Decrement(ref activeClients);
                }
                Trace.WriteLine("NUM CLIENTS: " + clients.Count + " " + activeClients);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        /// <summary>
        /// Does the same teardown as Logout with isServer true, but without raising LogoutMessage
        /// first.
        /// </summary>
        public void Close()
        {
            clients.Clear();
            activeClients = 0;

            if (CloseMessage != null)
            {
                CloseMessage();
            }
        }

        public StrokeInfo AddStroke(int clientId, StrokeInfo strokeData)
        {
            try
            {
                // An unknown client gets null back, and no stroke ID is used up.
                if (!clients.ContainsKey(clientId))
                {
                    return null;
                }
                // Any Id the caller set is overwritten. IDs come from one counter shared by all
                // clients: the first stroke anyone draws gets 0 and the next gets 1.
                strokeData.Id = Interlocked.Increment(ref nextID) - 1;
                strokeData.ClientID = clientId;

                Trace.WriteLine("Add stroke: " + clientId + " " + strokeData.Id );

                clients[clientId].AddStroke(strokeData);

                if (StrokeAddedMessage != null)
                {
                    StrokeAddedMessage(strokeData);
                }
            }
            catch (Exception)
            {
            }

            // If storing or broadcasting throws, the exception is swallowed and the caller still
            // gets strokeData with its assigned ID.
            return strokeData;
        }

        public StrokeInfo SetTempStroke(int clientId, StrokeInfo strokeData)
        {
            if (!clients.ContainsKey(clientId))
            {
                return null;
            }

            try
            {
                strokeData.ClientID = clientId;
                // A temporary stroke's ID comes from its client, not from the counter: client 3's
                // gets -3. Client IDs start at 1, so it can't match a permanent ID, which starts
                // at 0. It is broadcast as an added stroke but never stored in the layer.
                strokeData.Id = -clientId;

                if (StrokeAddedMessage != null)
                {
                    StrokeAddedMessage(strokeData);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
            return strokeData;
        }

        public StrokeInfo EraseStroke(int clientId, int strokeID)
        {           
            StrokeInfo result = null;
            try
            {
                System.Diagnostics.Trace.WriteLine("Server erase stroke: " + clientId + " " + strokeID);
                // A missing client or stroke throws KeyNotFoundException, which is caught below,
                // and the method returns null.
                StrokeInfo si = clients[clientId].Layer[strokeID];

                // Erasing keeps the original and adds a copy marked Erased with a fresh ID.
                // Erasing stroke 4 when the counter is at 9 stores stroke 9 as the erased copy.
                result = si.Clone(Interlocked.Increment(ref nextID) - 1);
                result.Erased = true;
                clients[clientId].AddStroke(result);

                Trace.WriteLine("Firing message");
                if (StrokeErasedMessage != null)
                {
                    Trace.WriteLine("Firing message");
                    StrokeErasedMessage(si, result);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }

            return result; 
        }

        /// <summary>
        /// Returns the client's own dictionary. An unknown clientId throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, StrokeInfo> GetLayer(int clientId)
        {
            return clients[clientId].Layer;          
        }

        public List<Client> GetAllClients()
        {
            return clients.Values.ToList();
        }

        /// <summary>
        /// Lists only active clients, unlike GetAllClients, which also includes logged-out records.
        /// </summary>
        public List<int> GetClientIDs()
        {
            List<int> IDs = new List<int>();
            foreach (Client c in clients.Values)
            {
                if (c.Active)
                {
                    IDs.Add(c.ID);
                }
            }
            return IDs;
        }

        public string GetClientName(int clientID)
        {
            if (!clients.ContainsKey(clientID))
            {
                return null;
            }
            return clients[clientID].Name;
        }
        public int NumClients 
        {
            get
            {
                return activeClients;
            }
        }

        public void ChangeBackground(int clientID, string filename, byte[] data)
        {
            background = filename;
            if (BackgroundChangedMessage != null)
            {
                BackgroundChangedMessage(clientID, filename, data);
            }
        }

        public string GetBackground()
        {
            return background;
        }

    }
}
