using System.Collections.Generic;
using System.IO;
using EvvoDex;
using EvvoDex.Models;
using Newtonsoft.Json;
using Xunit;

namespace EvvoDex.Tests
{
    public class DecoderTests
    {
        [Fact]
        public void Cars24PageIsCutIntoItems()
        {
            string html = "<html><body>" +
                "<div><img itemProp=\"image\" alt=\"2015 Toyota Corolla Ascent\" src=\"https://img.cars24.example/1.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/1\"><span class=\"a\">$12,500</span><ul class=\"b\"><li>85,000 km</li></ul></a></div>" +
                "<div><img itemProp=\"image\" alt=\"2019 Mazda CX-5 Maxx\" src=\"https://img.cars24.example/2.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/2\"><span class=\"a\">$27,990</span><ul class=\"b\"><li>40,210 km</li></ul></a></div>" +
                "</body></html>";

            List<Item> items = new Cars24Decoder().ExtractCarsAsync(html, "", "", "");

            Assert.Equal(2, items.Count);
            Assert.Equal("Toyota", items[0].Make);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal(2015, items[0].YearInt);
            Assert.Equal(12500, items[0].PriceInt);
            Assert.Equal(85000, items[0].KmInt);
            Assert.Equal("https://www.cars24.com/au/buy/1", items[0].Url);
            Assert.Equal("CX-5", items[1].Model);
            Assert.Equal(27990, items[1].PriceInt);
        }

        [Fact]
        public void GraysCutsThreeWordTitlesAndLotsWithoutPriceAndPutsLimitsInTheUrl()
        {
            string html = "<html><body>" +
                "<div class=\"\"><a href=\"https://www.graysonline.com/lot/1?spr=true\"><img data-src=\"https://img.grays.example/1.jpg\" alt=\"2015 Toyota Corolla\"/></a>" +
                "<span class=\"list-price\">$12,500</span></div>" +
                "<div class=\"\"><a href=\"https://www.graysonline.com/lot/2?spr=true\"><img data-src=\"https://img.grays.example/2.jpg\" alt=\"2012 Mazda 3 Neo\"/></a></div>" +
                "</body></html>";

            List<Item> items = new GraysDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Equal(2, items.Count);
            Assert.Equal(2015, items[0].YearInt);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal(12500, items[0].PriceInt);
            Assert.Equal("Neo", items[1].Badge);

            string url = GraysDecoder.GetCarUrlFromSearch("Any", "", "", "", "", "", "", "", "", "", "10000", "Any", "", "", "");
            Assert.Contains("&year=1980,1981,", url);
            Assert.Contains("&min-price=10000&max-price=500000", url);
        }

        [Fact]
        public void AllianceKeepsCarsOfTheLimitYears()
        {
            string html = "<table><tr>" +
                "<td nowrap width=10><a href='as_vehicle.aspx?id=1'><img src='https://www.allianceauctions.com.au/thumbnails/1.jpg'></a></td>" +
                "<td>101</td><td>03/15</td><td>TOYOTA</td><td>COROLLA</td><td>ASCENT</td><td>SEDAN</td><td>AUTO</td><td>WHITE</td><td>4</td><td>PETROL</td><td>85000</td><td>NSW</td></tr><tr>" +
                "<td nowrap width=10><a href='as_vehicle.aspx?id=2'><img src='https://www.allianceauctions.com.au/thumbnails/2.jpg'></a></td>" +
                "<td>102</td><td>06/12</td><td>MAZDA</td><td>3</td><td>NEO</td><td>HATCH</td><td>MANUAL</td><td>RED</td><td>4</td><td>PETROL</td><td>120000</td><td>NSW</td></tr></table>";

            string url = AllianceDecoder.GetCarUrlFromSearch("2015", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
            List<Item> items = new AllianceDecoder().ExtractCarsAsync(html, "", "", url);
            Assert.Single(items);
            Assert.Equal(2015, items[0].YearInt);

            url = AllianceDecoder.GetCarUrlFromSearch("", "2012", "", "", "", "", "", "", "", "", "", "", "", "", "");
            items = new AllianceDecoder().ExtractCarsAsync(html, "", "", url);
            Assert.Single(items);
            Assert.Equal("MAZDA", items[0].Make);
        }

        [Fact]
        public void F3ReadsAShortOdometerAndSendsTheKeyword()
        {
            string[] parts = new string[19];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "x>";
            }
            parts[0] = "><a href=lot.aspx?id=1 ";
            parts[1] = "x><img src=https://img.f3.example/1.jpg>";
            parts[5] = "x><a href=lot.aspx?id=1&/2015-TOYOTA-COROLLA-ASCENT-4DR-WHITE-AUTOMATIC-SEDAN>";
            parts[16] = "x><li>85000 kms</li>";
            string html = "<div class=result-item-image" + string.Join("class=", parts);

            List<Item> items = new F3Decoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("COROLLA", items[0].Model);
            Assert.Equal(85000, items[0].KmInt);

            string url = F3Decoder.GetCarUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "corolla");
            Assert.Contains("&keyword=corolla&", url);
        }

        [Fact]
        public void PicklesAndManheimKeywordSearchListsEachCarOnceUpToTwelve()
        {
            List<Item> cars = new List<Item>();
            for (int i = 0; i < 13; i++)
            {
                cars.Add(new Item { Site = "Facebook", YearInt = 2012, Make = "Mazda", Model = "3", Badge = "Neo", Url = "https://m.example/" + i });
            }
            cars.Add(new Item { Site = "Facebook", YearInt = 2015, Make = "Toyota", Model = "Corolla", Badge = "Ascent", Url = "https://t.example/1" });
            // the decoders read their car file at this fixed path
            File.WriteAllText(@"c:\temp\cars.json", JsonConvert.SerializeObject(cars));
            try
            {
                Assert.Equal(12, PickelsDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "2012 Mazda", 0).Count);
                Assert.Single(PickelsDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "Toyota Corolla", 0));
                Assert.Equal(12, ManheimDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "2012 Mazda", 0).Count);
                Assert.Single(ManheimDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "Toyota Corolla", 0));
            }
            finally
            {
                File.Delete(@"c:\temp\cars.json");
            }
        }
    }
}
