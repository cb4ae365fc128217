/*
 * Gives scripts a Query constructor that turns SQL text with {n} placeholders into parameterized
 * SQLite text plus a parameter list. Each placeholder is rewritten to @varN, and each argument
 * becomes one SQLiteParameter chosen by its type. The prototype passed to the base class is built
 * with an empty query and carries the script functions.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    internal class Query : ClrFunction
    {
        public Query(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "Query", new QueryInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public QueryInstance Construct(string q, params object[] a)
        {
            // Uses the prototype built in the Query constructor for each new instance.
            return new QueryInstance(this.InstancePrototype, q, a);
        }
    }

    public class QueryInstance : ObjectInstance
    {
        internal string query { get; private set; }
        internal List<SQLiteParameter> _params = new List<SQLiteParameter>();

        public QueryInstance(ObjectInstance prototype)
            : base(prototype)
        {
            PopulateFunctions();
            query = string.Empty;
        }

        public QueryInstance(ObjectInstance prototype, string q, params object[] a)
            : base(prototype)
        {
            query = q;
            int c = 0;

            for (int p = 0; p < a.Length; p++)
            {
                // Because c advances once per argument, {0} maps to the first one: "a={0} AND
                // b={1}" with ("x", 5) gives "a=@var0 AND b=@var1", with @var0 "x" and @var1 the
                // int 5.
                query = query.Replace("{" + c + "}", "@var" + c);

                if(a[p] is string || a[p] is ConcatenatedString)
                    _params.Add(new SQLiteParameter("@var" + c++, a[p].ToString()));
                else if (a[p] is int || a[p] is double)
                {
                    int i;
                    // Numbers whose text parses as an int are stored as int and the rest as
                    // double: 2.5 stays double, while 3.0 prints as "3" and becomes int 3.
                    if(int.TryParse(a[p].ToString(), out i))
                        _params.Add(new SQLiteParameter("@var" + c++, i));
                    else
                        _params.Add(new SQLiteParameter("@var" + c++, double.Parse(a[p].ToString())));
                }
                else if (a[p] is bool)
                    _params.Add(new SQLiteParameter("@var" + c++, a[p]));
                else if (a[p] == Null.Value || a[p] == Undefined.Value)
                    _params.Add(new SQLiteParameter("@var" + c++, DBNull.Value));
                else
                    _params.Add(new SQLiteParameter("@var" + c++, a[p].ToString()));


            }
        }
    }
}
