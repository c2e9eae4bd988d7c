using Agilent.Etms.Drivers;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    static class Simulated
    {
        /// <summary>
        /// A simulated instrument with the replies given as query, reply, query, reply...
        /// </summary>
        public static SimulatedInstrument With(params string[] queriesAndReplies)
        {
            SimulatedInstrument instrument = new SimulatedInstrument();
            for (int i = 0; i < queriesAndReplies.Length; i += 2)
                instrument.Replies[queriesAndReplies[i]] = queriesAndReplies[i + 1];
            return instrument;
        }
    }
}
