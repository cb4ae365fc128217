using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Jurassic;
using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// JavaScript constructor exposed as Sql: the script's own SQLite database,
    /// Scripts\&lt;script&gt;\sql.db, queried with Query objects.
    /// </summary>
    class Sql : ClrFunction
    {
        public Sql(ScriptEngine engine)
            : base(engine.Function.InstancePrototype, "Sql", new SqlInstance(engine.Object.InstancePrototype))
        {
        }

        [JSConstructorFunction]
        public SqlInstance Construct()
        {
            return new SqlInstance(this.InstancePrototype);
        }
    }

    public class SqlInstance : ObjectInstance
    {
        public SqlInstance(ObjectInstance prototype) : base(prototype)
        {
            this.PopulateFunctions();

            this.DefineProperty("query", new PropertyDescriptor(this["query"], PropertyAttributes.Sealed), true);
        }

        /// <summary>
        /// Runs a Query with its parameters bound. Gives the rows as objects keyed by column name
        /// (none for statements that return no rows), or null when the query fails.
        /// </summary>
        [JSFunction(Name = "query")]
        public ArrayInstance Query(object a)
        {
            QueryInstance q = a as QueryInstance;

            if (q == null || q.query.Length == 0)
                return null;

            string folder = Settings.Path + "Scripts\\" + this.Engine.ScriptName;
            List<object> rows = new List<object>();

            try
            {
                Directory.CreateDirectory(folder);

                // The native library opens the file itself, so it needs the real path.
                string file = new FileInfo(folder + "\\sql.db").FullName;

                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
                {
                    connection.Open();

                    using (SQLiteCommand command = new SQLiteCommand(q.query, connection))
                    {
                        command.Parameters.AddRange(q._params.ToArray());

                        using (SQLiteDataReader reader = command.ExecuteReader())
                            while (reader.Read())
                            {
                                ObjectInstance row = this.Engine.Object.Construct();

                                for (int i = 0; i < reader.FieldCount; i++)
                                    row.SetPropertyValue(reader.GetName(i), ToScript(reader.GetValue(i)), false);

                                rows.Add(row);
                            }
                    }
                }
            }
            catch
            {
                return null;
            }

            return this.Engine.Array.New(rows.ToArray());
        }

        /// <summary>
        /// SQLite integers come back as long, which scripts cannot hold; they become int or double.
        /// </summary>
        private static object ToScript(object value)
        {
            if (value is DBNull)
                return Null.Value;

            if (value is long)
            {
                long l = (long)value;
                return (l >= int.MinValue && l <= int.MaxValue) ? (object)(int)l : (double)l;
            }

            if (value is double || value is string)
                return value;

            return value.ToString();
        }
    }
}
