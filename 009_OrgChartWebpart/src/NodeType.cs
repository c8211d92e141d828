using System;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Enum for NodeType
    /// </summary>
    public enum NodeType 
    { 
        /// <summary>
        /// To specify Node in org chart Tree is Root
        /// </summary>
        RootNode, 

        /// <summary>
        /// To specify Node in org chart Tree is Child
        /// </summary>
        ChildNode 
    };
}
