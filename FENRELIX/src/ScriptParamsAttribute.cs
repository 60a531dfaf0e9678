/*
 * Declares a method attribute that can be applied more than once to the same method and collects
 * tokens from any number of strings, splitting each string on commas and spaces.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace FENRELIX
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ScriptParamsAttribute : Attribute
    {
        private static readonly string[] DELIMS = new[] { ",", " " };
        public List<string> Params { get; private set; }
        public bool IsOptional { get; set; }

        public bool RegisterWithoutParams { get; set; }

        public ScriptParamsAttribute(params string[] @params)
        {
            Params = new List<string>();
            foreach(var param in @params)
            {
                // Empty entries are dropped, so "a, b" and "a b" both add two tokens, and passing
                // no arguments leaves Params empty.
                Params.AddRange(param.Split(DELIMS, StringSplitOptions.RemoveEmptyEntries));
            }

        }

        
    }
}
