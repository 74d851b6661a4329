/*
 * Checks UnitHelper's conversions between force and torque units and its unit codes and families.
 * Also checks SenorMDLGenerator's parsing of sensor record lines, which are built here from a
 * SenorMDL's own command string, and the sort order of SenorBDData. The generator tests share the
 * DeviceState collection with the DeviceHelper tests.
 */
using System.Collections.Generic;
using DaltaRen;
using DaltaRen.Model;
using Xunit;

namespace DaltaRen.Tests
{
    public class UnitHelperTests
    {
        [Fact]
        public void ForceValuesConvertWithShiftedDecimals()
        {
            // 1234 N to code 2 (kN, per getUnitState) is 1234 / 1000 = 1.234. Dividing by 1000
            // adds three decimals to the 2 asked for, giving 1.23400.
            Assert.Equal("1.23400", UnitHelper.GetUnitVal(2, "N", 2, 9.8, 1234));
            // 98 divided by the gravity 9.8 gives 10, and one decimal is added, giving 10.000.
            Assert.Equal("10.000", UnitHelper.GetUnitVal(2, "N", 4, 9.8, 98));
            // Multiplying removes decimals, never below zero.
            Assert.Equal("2000", UnitHelper.GetUnitVal(2, "kN", 1, 9.8, 2));
        }

        [Fact]
        public void TorqueValuesConvertAndZeroGravityMeansNinePointEight()
        {
            // 1.5 becomes 1500, and the decimals drop to none.
            Assert.Equal("1500", UnitHelper.GetUnitVal(2, "Nm", 13, 9.8, 1.5));
            // 9.8 to code 17 (lbft, per getUnitState) gives 7.23 at the 2 decimals asked for.
            Assert.Equal("7.23", UnitHelper.GetUnitVal(2, "Nm", 17, 9.8, 9.8));
            // Lower-case nm is accepted, and gravity 0 is treated as 9.8, so 9.8 becomes 1.000.
            Assert.Equal("1.000", UnitHelper.GetUnitVal(2, "nm", 14, 0, 9.8));
        }

        [Fact]
        public void UnknownUnitOrCodeLeavesTheValue()
        {
            // An unknown unit, or code 11 (Nm) asked of a force unit, returns the value through
            // plain ToString, with no decimal formatting.
            Assert.Equal(12.5.ToString(), UnitHelper.GetUnitVal(2, "psi", 1, 9.8, 12.5));
            Assert.Equal(12.5.ToString(), UnitHelper.GetUnitVal(2, "N", 11, 9.8, 12.5));
        }

        [Fact]
        public void UnitCodesAndFamilies()
        {
            Assert.Equal(1, UnitHelper.getUnitState("N"));
            Assert.Equal(6, UnitHelper.getUnitState("gf"));
            Assert.Equal(11, UnitHelper.getUnitState("Nm"));
            Assert.Equal(17, UnitHelper.getUnitState("lbft"));
            // The upper-case KN maps to 2 as well.
            Assert.Equal(2, UnitHelper.getUnitState("KN"));
            Assert.Equal(0, UnitHelper.getUnitState("psi"));

            // Any force unit returns the same six units in this order.
            Assert.Equal(new[] { "N", "kN", "MN", "kgf", "tf", "gf" }, UnitHelper.getUnitsFromUnit("tf"));
            Assert.Contains("lbin", UnitHelper.getUnitsFromUnit("kNm"));
            Assert.DoesNotContain("N", UnitHelper.getUnitsFromUnit("Nmm"));
            // An unknown unit and null both give null, not an empty array.
            Assert.Null(UnitHelper.getUnitsFromUnit("psi"));
            Assert.Null(UnitHelper.getUnitsFromUnit(null));
        }
    }

    [Collection("DeviceState")]
    public class SenorMDLGeneratorTests
    {
        /// <summary>
        /// Takes the SenorMDL's own command string, replaces everything up to the first colon with
        /// 2, and turns line feeds into CR LF.
        /// </summary>
        private static string RecordLine(string id)
        {
            var s = new SenorMDL { Id = id, XH = "A1", BH = "07", ZLXS = "9.8", LC = "100", DW = "kN", XSW = "2",
                BCBDRQ = "2024-01-01", SCCJ = "M", JSZB = "JS", ZSH = "Z1", ZSYXRQ = "2025-01-01" };
            string line = s.ToBaseCMDStirng();
            return "2:" + line.Substring(line.IndexOf(':') + 1).Replace("\n", "\r\n");
        }

        [Fact]
        public void SensorRecordBecomesASensor()
        {
            SenorMDL s = SenorMDLGenerator.GenerateMaxSensor(RecordLine("3"));
            Assert.Equal("3", s.Id);
            Assert.Equal("kN", s.DW);
            Assert.Equal("2025-01-01", s.ZSYXRQ);
            Assert.IsNotType<ConcentricitySenorMDL>(s);

            Assert.IsNotType<ConcentricitySenorMDL>(SenorMDLGenerator.GenerateMulSensor(RecordLine("3")));
        }

        [Fact]
        public void ConcentricityPairComesBackAsConcentricitySensor()
        {
            // Id 92 makes GenerateMulSensor return a ConcentricitySenorMDL whose Name joins XH and
            // BH as A1(07). Id 3 above does not.
            SenorMDL s = SenorMDLGenerator.GenerateMulSensor(RecordLine("92"));
            Assert.IsType<ConcentricitySenorMDL>(s);
            Assert.Equal("A1(07)", s.Name);
        }

        [Fact]
        public void LinesThatAreNoSensorRecordGiveNull()
        {
            // A prefix other than 2, text without a colon, an empty record after "2:" and null all
            // give null rather than throwing.
            Assert.Null(SenorMDLGenerator.GenerateMaxSensor("5:A1+07+9.8"));
            Assert.Null(SenorMDLGenerator.GenerateMulSensor("garbage"));
            Assert.Null(SenorMDLGenerator.GenerateMaxSensor("2:"));
            Assert.Null(SenorMDLGenerator.GenerateMaxSensor(null));
        }
    }

    public class SenorBDDataTests
    {
        [Fact]
        public void SortPutsTheZeroPointFirstAndOrdersByNominalValue()
        {
            var list = new List<SenorBDData>
            {
                new SenorBDData { BDD = 50, Record = 500 },
                new SenorBDData { BDD = 0, Record = 3 },
                new SenorBDData { BDD = 10, Record = 100 },
            };
            // The sort uses SenorBDData's own comparison: BDD 0 first, then ascending, with each
            // Record moving with its point.
            list.Sort();
            Assert.Equal(new double[] { 0, 10, 50 }, list.ConvertAll(d => d.BDD));
            Assert.Equal(3, list[0].Record);
        }
    }
}
