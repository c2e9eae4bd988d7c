// Stand-in for the driver layer's enums, with only the values that the drivers use.
namespace Agilent.Etms.Drivers
{
    public enum PwrMtrChannel { A = 1, B = 2 }

    /// <summary>
    /// The fields of an "*IDN?" reply, in order.
    /// </summary>
    public enum DeviceIDFields { Manufacturer, Model, SerialNumber, FWRev }

    public enum OnOff { On, Off }

    public enum PwrMtrSensorFrequencyType { DecimalMultiplier }

    public enum DisplayUserPrompt { Yes }

    public enum PwrMtrDisplayResolution { Digit_1id = 1, Digit_2id = 2, Digit_3id = 3, Digit_4id = 4 }

    public enum PwrMtrChannelSpeed { Normal20 = 20, Fast40 = 40, VeryFast200 = 200 }

    public enum PwrMtrSensorRange { Low = 0, High = 1 }

    public enum PwrMtrAutoAveraging { UseFrequency }
}
