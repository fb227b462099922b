/*
 * Relays calls onward. Each handler method takes the same arguments as the matching Server
 * delegate, so it can be bound to that Server event. When called, it re-raises those arguments
 * through its own Routed event if that event has subscribers. The OneWay attribute makes a
 * remoting caller send the call without waiting for it to run and without receiving any exception
 * it throws, so a slow or failing subscriber doesn't hold up the caller.
 */
using System;

namespace RemoteClasses
{
    public class Events : MarshalByRefObject
    {
        public delegate void RoutedTextHandler(int id);
        public delegate void RoutedEventHandler();
        public delegate void RoutedDataHandler(StrokeInfo val);
        public delegate void RoutedData2Handler(StrokeInfo val, StrokeInfo val2);
        public delegate void RoutedViewModeChangedHandler(ServerViewModes mode);
        public delegate void RoutedBackgroundChangedHandler(int clientID, string filename, byte[] data);

        public event RoutedTextHandler RoutedLogin;
        public event RoutedTextHandler RoutedLogout;
        public event RoutedEventHandler RoutedClose;
        public event RoutedDataHandler RoutedStrokeAdded;
        public event RoutedData2Handler RoutedStrokeErased;
        public event RoutedViewModeChangedHandler RoutedViewModeChanged;
        public event RoutedBackgroundChangedHandler RoutedBackgroundChanged;

        //pomozu metoda koja osigurava da objekt koji je nasledjen od MarshaByRefObject ima beskonacno trajanje
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// With no subscribers the call does nothing; the null check is needed because invoking an
        /// event that has no handlers throws NullReferenceException.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void LoginHandler(int id)
        {
            if (RoutedLogin != null)
            {
                RoutedLogin(id);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void LogoutHandler(int id)
        {
            if (RoutedLogout != null)
            {
                RoutedLogout(id);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void CloseHandler()
        {
            if (RoutedClose != null)
            {
                RoutedClose();
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void StrokeAddedHandler(StrokeInfo val)
        {
            if (RoutedStrokeAdded != null)
            {
                RoutedStrokeAdded(val);
            }
        }

        /// <summary>
        /// val is the original stroke and val2 its copy marked Erased, in the same order
        /// Server.EraseStroke passes them.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void StrokeErasedHandler(StrokeInfo val, StrokeInfo val2)
        {
            if (RoutedStrokeErased != null)
            {
                RoutedStrokeErased(val, val2);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void ViewModeChangedHandler(ServerViewModes mode)
        {
            if (RoutedViewModeChanged != null)
            {
                RoutedViewModeChanged(mode);
            }
        }

        /// <summary>
        /// The byte array is passed on unchanged, so each subscriber receives the full image data
        /// along with the file name.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void BackgroundChangedHandler(int clientID, string filename, byte[] data)
        {
            if (RoutedBackgroundChanged != null)
            {
                RoutedBackgroundChanged(clientID, filename, data);
            }
        }
    }
}
