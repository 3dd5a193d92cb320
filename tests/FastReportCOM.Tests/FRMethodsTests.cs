/*
 * Checks the static FRMethods report functions against fixed inputs. These cover column look-ups
 * backed by the shared CColumnInfos, Romanian month and number words, the date suffix, splitting
 * "a/b/c" hour counts and unfolding semester codes. The collection name keeps xUnit from running
 * these tests in parallel with others that change the same column list.
 */
using System;
using System.Linq;
using FastReport.Utils;
using FastReportCOM;
using Xunit;

namespace FastReportCOM.Tests
{
    [Collection("CColumnInfos")]
    public class FRMethodsTests
    {
        [Fact]
        public void ColumnInfosRegisterTheirFunctionsAndAnswerLookUps()
        {
            CColumnInfos infos = CColumnInfos.GetInstance();
            // Getting the instance is enough for both functions to be registered under
            // NeptunMethods, in this order.
            Assert.Equal(new[] { "GetHeaderText", "GetWidth" }, RegisteredObjects.Functions.Where(f => f.Key == "NeptunMethods").Select(f => f.Value.Name));
            infos.Clear();
            infos.Add("Nev", "Név", 200);
            // A second Add with the same name is ignored, so look-ups still give "Név" and 200.
            infos.Add("Nev", "Másik", 10);
            Assert.Equal("Név", FRMethods.GetHeaderText("Nev"));
            Assert.Equal(200, FRMethods.GetWidth("Nev"));
            // Unknown names give an empty string and 0 rather than throwing.
            Assert.Equal(string.Empty, FRMethods.GetHeaderText("Nincs"));
            Assert.Equal(0, FRMethods.GetWidth("Nincs"));
            infos.Clear();
            Assert.Equal(0, infos.GetWidth("Nev"));
        }

        [Fact]
        public void RomanNamesAndNumbersHaveTheirBounds()
        {
            // Months run from 1 to 12 and number words from 0 to 10. Anything past the range gives
            // an empty string.
            Assert.Equal("ianuarie", FRMethods.RomanHonapok(1));
            Assert.Equal("decembrie", FRMethods.RomanHonapok(12));
            Assert.Equal(string.Empty, FRMethods.RomanHonapok(13));
            Assert.Equal("zero", FRMethods.RomanSzamok(0));
            Assert.Equal("zece", FRMethods.RomanSzamok(10));
            Assert.Equal(string.Empty, FRMethods.RomanSzamok(11));
            // For 3.25 the whole part becomes the word "trei" and the fraction is written as
            // hundredths, "25/100".
            Assert.Equal("trei 25/100", FRMethods.RomanNormalAlak(3.25));
        }

        [Fact]
        public void DatePostfixFollowsTheDay()
        {
            Assert.Equal("-jén", FRMethods.DatePostfix(new DateTime(2024, 3, 1)));
            Assert.Equal("-án", FRMethods.DatePostfix(new DateTime(2024, 3, 20)));
            Assert.Equal("-én", FRMethods.DatePostfix(new DateTime(2024, 3, 5)));
        }

        [Fact]
        public void OraszamokSplitAndSumWithTheirFallbacks()
        {
            // The first part of "2/1/3" goes to ElmeletiOraszam, the second to GyakorlatiOraszam
            // and the third to LaborOraszam. The second argument is read only when the first is
            // empty.
            Assert.Equal("2", FRMethods.ElmeletiOraszam("2/1/3", "9/9/9"));
            Assert.Equal("1", FRMethods.GyakorlatiOraszam("2/1/3", ""));
            Assert.Equal("3", FRMethods.LaborOraszam("", "2/1/3"));
            // A zero part gives an empty string, and so does a missing one: "4" has no second
            // part.
            Assert.Equal(string.Empty, FRMethods.ElmeletiOraszam("0/1/3", ""));
            Assert.Equal("4", FRMethods.ElmeletiOraszam("4", ""));
            Assert.Equal(string.Empty, FRMethods.GyakorlatiOraszam("4", ""));
            // Only the first argument is summed when it is not empty (2+1+3 = 6). For "1/x/2" the
            // part that is not a number adds nothing (1+2 = 3).
            Assert.Equal(6, FRMethods.OraszamokOsszege("2/1/3", "9"));
            Assert.Equal(3, FRMethods.OraszamokOsszege("", "1/x/2"));
            Assert.Equal(0, FRMethods.OraszamokOsszege("", ""));
        }

        [Fact]
        public void FelevAndTanevUnfoldWithShortInput()
        {
            // The last part picks the term: 1 gives "őszi" and 2 gives "tavaszi". With true, the
            // year and the term are wrapped in <b>.
            Assert.Equal("2023/24 tanév őszi félév", FRMethods.FelevFelbontasa("2023/24/1", false));
            Assert.Equal("<b>2023/24</b> tanév <b>tavaszi</b> félév", FRMethods.FelevFelbontasa("2023/24/2", true));
            Assert.Equal("2023 félév", FRMethods.FelevFelbontasa("2023", false));
            Assert.Equal("2023/24", FRMethods.TanevKibontasa("2023/24/1"));
            Assert.Equal("2023", FRMethods.TanevKibontasa("2023"));
        }
    }
}
