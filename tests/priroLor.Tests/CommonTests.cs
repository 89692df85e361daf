/*
 * Tests the helpers that format readings with their units, label access point security codes, and
 * order access points.
 */
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace priroLor.Tests
{
    public class CommonTests
    {
        [Fact]
        public void UnitStringsScaleEachReadingAndAppendItsUnits()
        {
            // The invariant culture keeps the dot as the decimal separator, whatever culture the
            // machine uses.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("7.25 pH", Common.toUnitStringWithUnit(725, Common.indexes._pH));
            // EC 150 becomes 1.50 mS/cm, and the ppm figure is 500 times that: 750.
            Assert.Equal("1.50mS/cm - 750ppm", Common.toUnitStringWithUnit(150, Common.indexes._EC));
            Assert.Equal("65.5 %", Common.toUnitStringWithUnit(655, Common.indexes._AH));
            Assert.Equal("1.20 kPa", Common.toUnitStringWithUnit(120, Common.indexes._VPD));
            // 253 becomes 25.3 °C, and 25.3 × 9/5 + 32 = 77.54 rounds to 77.5 °F.
            Assert.Equal("25.3°C - 77.5°F", Common.toUnitStringWithUnit(253, Common.indexes._WT));
        }

        [Fact]
        public void SecurityStringLabelsKnownCodesAndFlagsUnknownOnes()
        {
            Assert.Equal("security WPA2 PSK", new Device.AccessPoint { ENC = 3 }.securityString());
            // An ENC code outside the known ones is labelled "err" instead of throwing.
            Assert.Equal("security err", new Device.AccessPoint { ENC = 7 }.securityString());
        }

        [Fact]
        public void CompareSortsAccessPointsWeakestSignalFirst()
        {
            var list = new List<Device.AccessPoint>
            {
                new Device.AccessPoint { SSID = "mid", signal = 50 },
                new Device.AccessPoint { SSID = "strong", signal = 90 },
                new Device.AccessPoint { SSID = "weak", signal = 10 }
            };

            // compare orders access points by ascending signal, so the weakest one comes first.
            list.Sort(new Device().compare);

            Assert.Equal(new[] { "weak", "mid", "strong" }, list.ConvertAll(ap => ap.SSID));
        }
    }
}
