/*
 * Exposes HttpRequest to scripts as a constructor function; each script-side construction returns
 * a new HttpRequestInstance using this function's instance prototype.
 */
using System;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
	internal class HttpRequest : ClrFunction
	{
		public HttpRequest(ScriptEngine engine)
			: base(engine.Function.InstancePrototype, "HttpRequest",
			new HttpRequestInstance(engine.Object.InstancePrototype)) { }

		[JSConstructorFunction]
		public HttpRequestInstance Construct()
		{
			return new HttpRequestInstance(this.InstancePrototype);
		}
	}
}
