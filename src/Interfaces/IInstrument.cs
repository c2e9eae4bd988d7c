/*
 * Declares instrument-wide calls: three kinds of power reading, firmware revision, timeout in
 * milliseconds, status and reset, error-queue reads and clears, and operation-complete checks with
 * an optional timeout.
 */
using System;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public interface IInstrument
    {
        double ReadPower();
        double MeasPower();
        double FetchPower();
        string FWRev { get; }
        Int32 TimeOut_ms { get; set; }
        void ClearStatus();
        void Reset();
        string GetError();
        int GetErrorNumber();
        void ClearErrorQueue();
        void ClearErrorQueue(bool writeToLogfile);
        bool OperationComplete();
        bool OperationComplete(int Timeout_ms);
    }
}
