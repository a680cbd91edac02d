/*
 * Holds an initialized flag that the shown code never changes, plus an empty Initialize method and
 * an empty constructor.
 */
using System;
namespace RuntimeSupport
{
	internal class RuntimeHelper
	{
        static Boolean initialized = false;
        /// <summary>
        /// NoInlining keeps each empty body a real call the JIT cannot inline away.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RuntimeHelper() {
        }
	}
}
