/*
 * Declares the PGNs a parameter group class handles, optionally with a resolver type that picks
 * among classes sharing a PGN. The factory registers the class for every listed PGN, while
 * ParameterGroupBase reads only the first. Ranges are inclusive and added before any extra list,
 * and duplicates are kept.
 */
using System;
using System.Collections.Generic;

namespace EvveTra.Can.Messaging
{
    public class ParameterGroupAttribute : Attribute
    {
        public ParameterGroupAttribute(int pgn)
        {
            _pgns.Add(pgn);
        }

        public ParameterGroupAttribute(Type conditionalTypeResolver, int pgn)
        {
            _pgns.Add(pgn);
            // The resolver type is checked when the attribute is constructed, so a bad type
            // surfaces as ArgumentException when the attribute is read through reflection.
            AssignConditionalParameterGroupTypeResolver(conditionalTypeResolver);
        }

        public ParameterGroupAttribute(Type conditionalTypeResolver, int[] pgns)
        {
            AssignConditionalParameterGroupTypeResolver(conditionalTypeResolver);

            foreach (var pgn in pgns)
            {
                _pgns.Add(pgn);
            }
        }

        public ParameterGroupAttribute(int[] pgns)
        {
            foreach (var pgn in pgns)
            {
                _pgns.Add(pgn);
            }
        }

        public ParameterGroupAttribute(Type conditionalTypeResolver, int startPgn, int endPgn)
        {
            AssignConditionalParameterGroupTypeResolver(conditionalTypeResolver);
            // Inclusive: 10 to 12 adds 10, 11 and 12; a start above the end adds nothing from the
            // range.
            for (var pgn = startPgn; pgn <= endPgn; pgn++)
            {
                _pgns.Add(pgn);
            }
        }

        public ParameterGroupAttribute(int startPgn, int endPgn)
        {
            for (var pgn = startPgn; pgn <= endPgn; pgn++)
            {
                _pgns.Add(pgn);
            }
        }

        public ParameterGroupAttribute(Type conditionalTypeResolver, int startPgn, int endPgn, params int[] pgns)
        {
            AssignConditionalParameterGroupTypeResolver(conditionalTypeResolver);

            //Add specified range of pgns
            for (var pgn = startPgn; pgn <= endPgn; pgn++)
            {
                _pgns.Add(pgn);
            }

            //And then the rest
            foreach (var pgn in pgns)
            {
                _pgns.Add(pgn);
            }
        }

        public ParameterGroupAttribute(int startPgn, int endPgn, params int[] pgns)
        {
            for (var pgn = startPgn; pgn <= endPgn; pgn++)
            {
                _pgns.Add(pgn);
            }

            foreach (var pgn in pgns)
            {
                _pgns.Add(pgn);
            }
        }

        /// <summary>
        /// Lets a constant of another static type be passed; it is unboxed to int and throws
        /// InvalidCastException if it cannot be.
        /// </summary>
        public ParameterGroupAttribute(object pgn) : this((int) pgn)
        {
        }

        private void AssignConditionalParameterGroupTypeResolver(Type conditionalTypeResolver)
        {
            if (!typeof (IConditionalParameterGroupTypeResolver).IsAssignableFrom(conditionalTypeResolver))
            {
                throw new ArgumentException("The type " + conditionalTypeResolver.FullName + " does not implement interface IConditionalParameterGroupTypeResolver");
            }

            ConditionalParameterGroupTypeResolver = conditionalTypeResolver;
        }

        /// <summary>
        /// Order matters: ParameterGroupBase uses the first entry, which is the range start when a
        /// range is given and otherwise the first listed PGN.
        /// </summary>
        public IEnumerable<int> Pgns => _pgns;

        public Type ConditionalParameterGroupTypeResolver { get; private set; }

        /// <summary>
        /// Field initializers run before constructor bodies, so the list exists when each
        /// constructor adds to it.
        /// </summary>
        private readonly List<int> _pgns = new List<int>();
    }
}
