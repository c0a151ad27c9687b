using System.Collections.Generic;
using System.Linq;

namespace NORSANEX.AttributedString
{
    /// <summary>
    /// A string made of runs, each run a stretch of the text with one set of attributes.
    /// </summary>
    public class AttributedString
    {
        private class AttributeRun
        {
            public string Text;
            public Dictionary<Attribute, object> Attributes;
        }

        private readonly List<AttributeRun> runs = new List<AttributeRun>();

        public AttributedString(string text) : this(text, new Dictionary<Attribute, object>())
        {
        }

        public AttributedString(string text, IDictionary<Attribute, object> attributes)
        {
            AppendRun(text, attributes);
        }

        /// <summary>
        /// The uniform stretches in order; together they spell the whole text.
        /// </summary>
        public IEnumerable<(string Text, IReadOnlyDictionary<Attribute, object> Attributes)> Runs =>
            runs.Select(run => (run.Text, (IReadOnlyDictionary<Attribute, object>)run.Attributes));

        /// <summary>
        /// Sets the attributes over the range, splitting the runs at its ends; attributes of other
        /// keys stay as they were.
        /// </summary>
        public void AddAttributes(IDictionary<Attribute, object> attributes, int location, int length)
        {
            SplitRun(location);
            SplitRun(location + length);
            var start = 0;
            foreach (var run in runs)
            {
                if (start >= location && start < location + length)
                {
                    foreach (var attribute in attributes)
                    {
                        run.Attributes[attribute.Key] = attribute.Value;
                    }
                }
                start += run.Text.Length;
            }
        }

        public void Append(AttributedString attributedString)
        {
            foreach (var run in attributedString.runs)
            {
                AppendRun(run.Text, run.Attributes);
            }
        }

        /// <summary>
        /// The appended text carries no attributes.
        /// </summary>
        public void Append(string text)
        {
            AppendRun(text, new Dictionary<Attribute, object>());
        }

        private void AppendRun(string text, IDictionary<Attribute, object> attributes)
        {
            if (text.Length > 0)
            {
                runs.Add(new AttributeRun { Text = text, Attributes = new Dictionary<Attribute, object>(attributes) });
            }
        }

        private void SplitRun(int index)
        {
            var start = 0;
            for (var i = 0; i < runs.Count; i++)
            {
                var run = runs[i];
                if (index > start && index < start + run.Text.Length)
                {
                    runs.Insert(i + 1, new AttributeRun { Text = run.Text.Substring(index - start), Attributes = new Dictionary<Attribute, object>(run.Attributes) });
                    run.Text = run.Text.Substring(0, index - start);
                    return;
                }
                start += run.Text.Length;
            }
        }
    }
}
