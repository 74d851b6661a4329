namespace DaltaRen
{
    /// <summary>
    /// A serial port the pages list and connect to. Device is the model chosen with the radio
    /// buttons; Name starts with it, so DeviceHelper reads the model from the part before '-'.
    /// </summary>
    public class SerialMDL
    {
        public SerialMDL(string port)
        {
            Port = port;
        }

        public string Port { get; set; }
        public string Baud { get; set; }
        public string Device { get; set; }

        public string Name => Device + "-" + Port;

        // A ComboBox without DisplayMemberPath (ForceUltraWindow.seriesList) shows this text.
        public override string ToString() => Port;
    }
}
