/*
 * Holds two string-keyed value maps, Left and Right, with no behavior.
 */
namespace Editor
{
    using System;
    using System.Collections.Generic;
    
    public class Conflict
    {
        public Dictionary<string, Object> Left;
        public Dictionary<string, Object> Right;
  
    }
}
