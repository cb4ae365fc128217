using callisto.Scripting.Objects;

namespace callisto.Scripting
{
    /// <summary>
    /// The global functions of one script: print, user lookups, sendPM and helpers.
    /// </summary>
    class Global
    {
        private CallistoScript script;

        public Global(CallistoScript script)
        {
            this.script = script;
        }

        public void Print(object a, object b) { }
        public User FirstUser() { return null; }
        public User FirstLinked() { return null; }
        public BannedUser FirstBanned() { return null; }
        public User User(object a, object b) { return null; }
        public bool CanScript(object a) { return false; }
        public void SendPM(object a, object b, object c) { }
        public string ClrName(object a) { return string.Empty; }
        public int ByteLength(object a) { return 0; }
    }
}
