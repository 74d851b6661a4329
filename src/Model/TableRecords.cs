namespace DaltaRen.Model
{
    /// <summary>
    /// A calibration table row: nominal point, three readings and their average, as text.
    /// B and K are the break point and slope of a segment when the table is rebuilt from a ratio string.
    /// </summary>
    public class BDData
    {
        public string BDD { get; set; }
        public string YQSZ1 { get; set; }
        public string YQSZ2 { get; set; }
        public string YQSZ3 { get; set; }
        public string JPZ { get; set; }
        public decimal B { get; set; }
        public decimal K { get; set; }
    }

    /// <summary>
    /// A verification table row: point, standard reading, three readings, average, relative error
    /// and repeatability.
    /// </summary>
    public class JDData
    {
        public string JDD { get; set; }
        public string LLZH { get; set; }
        public string YQSZ1 { get; set; }
        public string YQSZ2 { get; set; }
        public string YQSZ3 { get; set; }
        public string JPZ { get; set; }
        public string XDWC { get; set; }
        public string CFXWC { get; set; }
    }

    /// <summary>
    /// A two-channel verification row of the USB and ForceProS pages: six readings, average and
    /// deviation per channel.
    /// </summary>
    public class USBJDData
    {
        public string JDD { get; set; }
        public string YQSZ11 { get; set; }
        public string YQSZ12 { get; set; }
        public string YQSZ13 { get; set; }
        public string YQSZ14 { get; set; }
        public string YQSZ15 { get; set; }
        public string YQSZ16 { get; set; }
        public string YQSZ21 { get; set; }
        public string YQSZ22 { get; set; }
        public string YQSZ23 { get; set; }
        public string YQSZ24 { get; set; }
        public string YQSZ25 { get; set; }
        public string YQSZ26 { get; set; }
        public string JPZ1 { get; set; }
        public string JPZ2 { get; set; }
        public string PLZ1 { get; set; }
        public string PLZ2 { get; set; }
    }

    /// <summary>
    /// The header of the USB and ForceProS verification record.
    /// </summary>
    public class ExportUsbDataMDL
    {
        public string CCBH { get; set; }
        public string KHMC { get; set; }
        public string YQMC { get; set; }
        public string XH { get; set; }
        public string LC { get; set; }
        public string SCCJ { get; set; }
        public string CCYJ { get; set; }
        public string CCDD { get; set; }
        public string WD { get; set; }
        public string SD { get; set; }
        public string JDRQ { get; set; }
        public string JianLDXDWC { get; set; }
        public string JianLDPY { get; set; }
    }

    /// <summary>
    /// The header of the verification record and certificate of the MainWindow, SmartForce and
    /// Force3CH pages.
    /// </summary>
    public class ExportDataMDL : ExportUsbDataMDL
    {
        public string DJH { get; set; }
        public string DW { get; set; }
        public string FX { get; set; }
        public string MainSenorJDY { get; set; }
        public string MainSenorHYY { get; set; }
        public string MainSenorMJ { get; set; }
        public string MainSenorName { get; set; }
        public string MainSenorLC { get; set; }
        public string MainSenorBH { get; set; }
        public string MainSenorXH { get; set; }
        public string MainSenorZSYXRQ { get; set; }
        public string MainSenorJSZB { get; set; }
    }

    /// <summary>
    /// A sensor of the concentricity pair (ids 91 and 92, the pair that
    /// MultiDeviceControlHelper.SelectConcentricitySensorCmd selects).
    /// </summary>
    public class ConcentricitySenorMDL : SenorMDL
    {
    }
}
