/*
 * Holds one user's server-side record: the ID and name Server.Login assigns, whether they are
 * logged in, and their strokes keyed by stroke ID. As a MarshalByRefObject, it reaches remote
 * callers as a proxy rather than as a copy.
 */
using System;
using System.Collections.Generic;

namespace RemoteClasses
{
    public class Client : MarshalByRefObject
    {
        private int id;
        private string name;
        private Dictionary<int, StrokeInfo> layer;
        private Boolean active = true;

        public Client(int Id, string myName)
        {
            ID = Id;
            Name = myName;
            layer = new Dictionary<int, StrokeInfo>();
        }

        public Boolean Active
        {
            get { return active; }
            set { active = value; }
        }

        public void AddStroke(StrokeInfo si)
        {
            // Dictionary.Add throws ArgumentException if this layer already holds a stroke with
            // the same Id.
            layer.Add(si.Id, si);
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Dictionary<int, StrokeInfo> Layer
        {
            get { return layer; }
        }
    }
}
