// Stand-in for PostSharp.Aspects, which NuGet does not serve. PostSharp is a build-time weaver that
// calls an aspect's hooks around the methods it is applied to; this stand-in weaves nothing. It only
// gives src/Logger.cs the base class and arguments it builds on, so its hooks can be called directly.
using System;
using System.Reflection;

namespace PostSharp.Aspects
{
    [Serializable]
    public class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        public virtual void OnExit(MethodExecutionArgs args)
        {
        }

        public virtual void OnException(MethodExecutionArgs args)
        {
        }
    }

    public class MethodExecutionArgs
    {
        /// <summary>
        /// The method whose boundary the hook is called at.
        /// </summary>
        public MethodBase Method { get; set; }
    }
}
