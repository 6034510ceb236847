using System;

namespace EvveTra.Can.Messaging
{
    public interface IParameterGroupFactory
    {
        bool GetIsSingleFrame(int pgn);


        bool GetIsSingleFrame(int canId, bool isExtended);

        IParameterGroup Create(CanFrame canFrame);

        /// <summary>
        ///     Creates a ParameterGroup instance from the pgn contained in the identifier,
        ///     and populates it with the given data.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        IParameterGroup Create(IIdentifier id, byte[] data, DateTime timestamp);

        /// <summary>
        /// Throws InvalidCastException if the created instance is not a T, including the generic
        /// fallback.
        /// </summary>
        T Create<T>(IIdentifier id, byte[] data, DateTime timestamp) where T : IParameterGroup;

        IIdentifier CreateIdentifier(int canId, bool isExtended);

        /// <summary>
        /// Registers the type as the unconditional default for the pgn, replacing an earlier
        /// default.
        /// </summary>
        void AddType(int pgn, Type parameterGroupType);
        void AddType(int pgn, Type parameterGroupType, IConditionalParameterGroupTypeResolver conditionalTypeResolver);
    }
}
