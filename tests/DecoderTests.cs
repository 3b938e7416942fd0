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
    }
}
