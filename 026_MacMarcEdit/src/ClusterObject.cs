/*
 * Holds a description and an index string for one item, plus a list of child items. An object
 * counts as a cluster group exactly when ClusterObjects holds at least one child.
 */
using Foundation;
using System;
using System.Collections.Generic;

namespace Mac_MarcEdit
{
    public class ClusterObject : NSObject
    {
        public String MyDescription { get; set; } = "";
        public String MyIndexes { get; set; } = "";
        public bool IsClusterGroup
        {
            get
            {
                return this.ClusterObjects.Count > 0;
            }
        }
        public List<ClusterObject> ClusterObjects = new List<ClusterObject>();

        public ClusterObject()
        {

        }
        public ClusterObject(String description, String indexes)
        {
            this.MyDescription = description;
            this.MyIndexes = indexes;
        }
    }
}
