using System.Collections;
using System.Collections.Generic;

namespace Graph3D
{
    /// <summary>
    /// A closed interval sampled from From to To by Step. Enumerating it visits the values that the
    /// graphs' loops visit, so Count() counts their samples.
    /// </summary>
    public struct Range : IEnumerable<double>
    {
        public Range(double from, double to, int count)
        {
            From = from;
            To = to;
            Step = (to - from) / count;
        }

        public double From { get; private set; }

        public double To { get; private set; }

        public double Step { get; private set; }

        public IEnumerator<double> GetEnumerator()
        {
            for (var x = From; x <= To; x += Step)
                yield return x;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
