using System.Collections.Generic;
using EvvoDex;
using EvvoDex.Models;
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
        public void GumtreeBikesUrlTakesTheFiltersAndPageSkipsALongTitle()
        {
            Assert.Equal("https://www.gumtree.com.au/s-motorcycles/c18626?price=600.00__500000.00",
                GumtreeBikesDecoder.GetBikeUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 0));
            Assert.Equal("https://www.gumtree.com.au/s-motorcycles/motorcyclesbodytype-Naked/motorcyclesmake-ducati/motorcyclestransmission-m/"
                + "motorcyclesmileageinkms-0__20000/motorcyclesyear-2015__2019/c18626l3008839?price=1000.00__9000.00",
                GumtreeBikesDecoder.GetBikeUrlFromSearch("2015", "2019", "Ducati", "", "", "", "20,000 km", "NSW", "", "Naked",
                    "$1,000", "$9,000", "Manual", "", "", int.MaxValue));

            string html = "{\"ads\":[{\"id\":1,\"description\":\"a\",\"title\":\"2019 Honda CBR1000RRFireblade-SP-Special\",\"priceText\":\"$21,000\"}," +
                "{\"id\":2,\"description\":\"b\",\"title\":\"2015 Ducati Multistrada 1200\",\"priceText\":\"$11,000\"}]}";
            List<Item> items = new GumtreeBikesDecoder().ExtractBikesAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("Multistrada", items[0].Model);
            Assert.Equal(11000, items[0].PriceInt);
        }

        [Fact]
        public void BikeSalesUrlReachesThisYearAndPageSkipsALongTitle()
        {
            string url = BikeSalesDecoder.GetCarUrlFromSearch("", "", "Ducati", "", "", "", "", "", "", "", "", "", "", "", "");
            string range = "Year.range(1960..";

            Assert.True(int.Parse(url.Substring(url.IndexOf(range) + range.Length, 4)) >= System.DateTime.Now.Year);

            string html = "<div class=\"listing-item card showcase\"><h3 class=\"sv-title\">2019 Honda CBR1000RRFireblade-SP-Special</h3></div>" +
                "<div class=\"listing-item card showcase\"><h3 class=\"sv-title\">2018 Ducati Monster</h3><div class=\"sv-price\">$9,990 </div></div>" +
                "<div class=\"listing-item card showcase end\"></div>";
            List<Item> items = new BikeSalesDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("Monster", items[0].Model);
        }
    }
}
