/*
 * Checks that the shipped sample settings deserialize into elgak with the expected shape, and that
 * a negative mSpeed makes loading fail.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace sElogak.Tests
{
    public class SettingsTests
    {
        static readonly string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml"));

        static elgak Load(string xml)
        {
            using (TextReader reader = new StringReader(xml))
            {
                // XmlSerializer reports a value it cannot read by throwing
                // InvalidOperationException, which the second test expects.
                return (elgak)new XmlSerializer(typeof(elgak)).Deserialize(reader);
            }
        }

        [Fact]
        public void ShippedSampleLoadsQuartersWithMonthsAndBuyers()
        {
            elgak m_pre = Load(shipped);
            Assert.Equal("chrome", m_pre.mBrowser);
            Assert.Equal(2, m_pre.Step01.itm01.Length);
            foreach (var item in m_pre.Step01.itm01)
            {
                Assert.False(string.IsNullOrEmpty(item.etos));
                Assert.False(string.IsNullOrEmpty(item.trimhno));
                Assert.InRange(item.mhniaia.Length, 2, 3);
                foreach (var mhnas in item.mhniaia)
                {
                    Assert.False(string.IsNullOrEmpty(mhnas.mhnas));
                    Assert.InRange(mhnas.agorasths.Length, 1, 2);
                    Assert.All(mhnas.agorasths, a => Assert.False(string.IsNullOrEmpty(a.afm_agorasth)));
                }
            }
        }

        [Fact]
        public void NegativeSpeedDoesNotLoad()
        {
            // Guards the Replace below: if the sample's speed text changed, the Replace would do
            // nothing and the test would fail here, not on a missing exception.
            Assert.Contains("<mSpeed>500</mSpeed>", shipped);
            Assert.Throws<InvalidOperationException>(() => Load(shipped.Replace("<mSpeed>500</mSpeed>", "<mSpeed>-1</mSpeed>")));
        }
    }
}
