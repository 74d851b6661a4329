using DaltaRen.Model;

namespace DaltaRen
{
    /// <summary>
    /// Turns a sensor record line the instrument sends (code 2, "2:Id+XH+BH+...", the field order
    /// of SenorMDL.ToBaseCMDStirng) into a SenorMDL, or null when the line is not one.
    /// </summary>
    public static class SenorMDLGenerator
    {
        // MultiDeviceControlHelper.SelectConcentricitySensorCmd always selects sensors 91 and 92.
        private static readonly string[] ConcentricityIds = { "91", "92" };

        public static SenorMDL GenerateMaxSensor(string line)
        {
            return Generate(line, new SenorMDL());
        }

        /// <summary>
        /// For the three-channel page: the concentricity pair comes back as ConcentricitySenorMDL.
        /// </summary>
        public static SenorMDL GenerateMulSensor(string line)
        {
            SenorMDL senor = GenerateMaxSensor(line);
            if (senor == null || System.Array.IndexOf(ConcentricityIds, senor.Id) < 0) return senor;
            return Generate(line, new ConcentricitySenorMDL());
        }

        private static SenorMDL Generate(string line, SenorMDL senor)
        {
            if (line == null) return null;
            line = line.Trim();
            if (!line.StartsWith(DeviceCMDType.GET_SEN + ":")) return null;
            senor.InitSenorMDL(line, senor.dic);
            if (string.IsNullOrEmpty(senor.Id)) return null;
            return senor;
        }
    }
}
