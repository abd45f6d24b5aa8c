/*
 * Checks the text helpers. Status codes 0 to 5 must give the Description attribute of the matching
 * TimeStampResponseStatus member, and other codes the default text. Failure-info values map to
 * their resource texts, and the common name is read from a certificate subject.
 */
using QTSAKlient2.Enums;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using System.ComponentModel;
using Xunit;

namespace QTSAKlient2.Tests
{
    public class TextsTests
    {
        [Fact]
        public void StatusTextsAreTheStatusDescriptions()
        {
            for (int status = 0; status <= 5; status++)
            {
                // Casting the code and calling ToString gives the member name, which is used to
                // find the field and its DescriptionAttribute. This assumes a named member exists
                // for each of 0 to 5.
                var member = typeof(TimeStampResponseStatus).GetField(((TimeStampResponseStatus)status).ToString());
                var description = (DescriptionAttribute)member.GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
                Assert.Equal(description.Description, GetEnumDesrciption.GetTsrStatusString(status));
            }
            Assert.Equal(Resources.TsrStatusString_SwitchDefault, GetEnumDesrciption.GetTsrStatusString(6));
        }

        [Fact]
        public void SingleFailureBitsHaveTheirTextAndCombinedOnesTheDefault()
        {
            Assert.Equal(Resources.TsrPkiFailureInfo_128, GetEnumDesrciption.GetTsrPkiFailureInfo(Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.BadAlg));
            Assert.Equal(Resources.TsrPkiFailureInfo_1073741824, GetEnumDesrciption.GetTsrPkiFailureInfo(Org.BouncyCastle.Asn1.Cmp.PkiFailureInfo.SystemFailure));
            Assert.NotEqual(Resources.TsrPkiFailureInfo_Default, Resources.TsrPkiFailureInfo_128);
            // 0x84 sets two bits, 0x80 (BadAlg, 128) and 0x04, so it is no single failure and gets
            // the default text.
            Assert.Equal(Resources.TsrPkiFailureInfo_Default, GetEnumDesrciption.GetTsrPkiFailureInfo(0x84));
        }

        [Fact]
        public void CommonNameIsReadFromTheSubject()
        {
            Assert.Equal("Jan Novák", CertificateUtils.FindCertCommonName(Profile.Certificate("C=CZ, O=Firma, CN=Jan Novák")));
            Assert.Null(CertificateUtils.FindCertCommonName(Profile.Certificate("C=CZ, O=Firma")));
        }
    }
}
