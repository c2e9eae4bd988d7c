using System;
using System.Globalization;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Holds the I/O port that the caller hands in and does the SCPI I/O with it.
    /// </summary>
    public class InstrumentBase
    {
        IDirectIO mDirectIO = null;
        string mModelNumber = "";
        string mOptions = null;
        protected CommonLib mCommonLib = new CommonLib();

        public InstrumentBase(IDirectIO directIO)
        {
            mDirectIO = directIO;
        }

        public IDirectIO DirectIO { get { return mDirectIO; } }

        /// <summary>
        /// The model field of the "*IDN?" reply, asked once and kept.
        /// </summary>
        public string ModelNumber
        {
            get
            {
                if (String.IsNullOrEmpty(mModelNumber))
                    mModelNumber = QueryDevice("*IDN?").Split(',')[(int)DeviceIDFields.Model].Trim();
                return mModelNumber;
            }
        }

        /// <summary>
        /// The "*OPT?" reply, asked once and kept.
        /// </summary>
        public string Options
        {
            get
            {
                if (mOptions == null)
                    mOptions = QueryDevice("*OPT?");
                return mOptions;
            }
        }

        public Int32 TimeOut_ms
        {
            get { return DirectIO.DeviceTimeOutmSec; }
            set { DirectIO.DeviceTimeOutmSec = value; }
        }

        public bool OperationComplete()
        {
            return QueryDevice("*OPC?") == "1";
        }

        #region SCPI IO
        public void WriteDevice(string command)
        {
            DirectIO.WriteDevice(command);
        }

        /// <summary>
        /// Reads one reply without its line end. When nothing comes before the port's timeout,
        /// the port's exception goes on to the caller.
        /// </summary>
        public string ReadDevice()
        {
            string response = "";
            DirectIO.ReadDevice(ref response);
            return response.TrimEnd('\n', '\r');
        }

        public string QueryDevice(string command)
        {
            WriteDevice(command);
            return ReadDevice();
        }

        public void QueryDevice(string command, out int value)
        {
            value = Convert.ToInt32(QueryDevice(command), CultureInfo.InvariantCulture);
        }

        public void QueryDevice(string command, out double value)
        {
            value = Convert.ToDouble(QueryDevice(command), CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
