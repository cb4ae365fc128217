using Jurassic.Library;

namespace callisto.Scripting.Objects
{
    /// <summary>
    /// The PM handed to onPM. Its text can be tested and edited; a PM left empty is not sent.
    /// </summary>
    class PM : ObjectInstance
    {
        private PMObject pm;

        public PM(ObjectInstance prototype, PMObject pm) : base(prototype)
        {
            this.PopulateFunctions();
            this.pm = pm;
        }

        [JSFunction(Name = "contains")]
        public bool Contains(string text)
        {
            return this.pm.Contains(text);
        }

        [JSFunction(Name = "remove")]
        public void Remove(string text)
        {
            this.pm.Remove(text);
        }

        [JSFunction(Name = "replace")]
        public void Replace(string old_text, string new_text)
        {
            this.pm.Replace(old_text, new_text);
        }

        public override string ToString()
        {
            return "[object PM]";
        }
    }
}
