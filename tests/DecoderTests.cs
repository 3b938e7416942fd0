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
        public void JohnhughesVolkswagenSkipsALongModelAndReadsAThreeWordTitle()
        {
            string html = "<html><body>" +
                "<div itemCondition\"><a href=\"https://jh.example/used-volkswagen-victoria-park/view/2016-volkswagen-amarok/1\"><h3 itemprop=\"name\">2016 Volkswagen Amarok-TDI420-Highline-Edition Core</h3></a></div>" +
                "<div itemCondition\"><a href=\"https://jh.example/used-volkswagen-victoria-park/view/2017-volkswagen-golf/2\"><h3 itemprop=\"name\">2017 Volkswagen Golf</h3></a><h2 class=\"listing-price\">$19,990</h2></div>" +
                "</body></html>";

            List<Item> items = new JohnhughesVolkswagenDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2017, items[0].YearInt);
            Assert.Equal("Golf", items[0].Model);
            Assert.Equal("", items[0].Badge);
            Assert.Equal(19990, items[0].PriceInt);
        }

        [Fact]
        public void AudiSearchUrlKeepsFiltersAndPageSkipsALongModel()
        {
            string url = AudiSearchDecoder.GetCarUrlFromSearch("2015", "", "Audi", "A4", "TFSI", "10000", "50000", "VIC", "", "", "", "", "", "", "");
            Assert.Equal("https://audisearch.com.au/listing/A4?pricefrom=0&priceto=500000&yearfrom=2015&yearto=" + System.DateTime.Now.Year +
                "&kmsfrom=10000&kmsto=50000&badge=TFSI&state=vic", url);

            string html = "<html><body>" +
                "<h3 class=\"cl-title\"><a href=\"https://audisearch.com.au/listing/1\" title=\"2018 Audi A4-Avant-45-TFSI-quattro-Sport S line\"></a></h3>" +
                "<h3 class=\"cl-title\"><a href=\"https://audisearch.com.au/listing/2\" title=\"2019 Audi Q5\"></a><span>$45,990</span></h3>" +
                "</body></html>";
            List<Item> items = new AudiSearchDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("Q5", items[0].Model);
            Assert.Equal("", items[0].Badge);
            Assert.Equal(45990, items[0].PriceInt);
        }

        [Fact]
        public void CarCitySkipsALongModelAndReadsAThreeWordTitle()
        {
            string html = "<html><body>" +
                "<div class=\"cl-title flex-basic\">\n<a href=\"https://www.carcity.com.au/stock/1\" class=\"cl-img\" title=\"2016 Toyota HiLux-SR5-Double-Cab-Pick-Up 4x4\"></a></div>" +
                "<div class=\"cl-title flex-basic\">\n<a href=\"https://www.carcity.com.au/stock/2\" class=\"cl-img\" title=\"2017 Toyota Corolla\"></a><span>$16,990</span></div>" +
                "</body></html>";

            List<Item> items = new CarCityDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2017, items[0].YearInt);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal("", items[0].Badge);
            Assert.Equal("https://www.carcity.com.au/stock/2", items[0].Url);
        }

        [Fact]
        public void SuttonsSkipsOnlyTheCardWithALongModel()
        {
            string html = "<html><body>" +
                "<div class=\"card__footer\"><a class=\"card--clickable\" href=\"/inventory/cars/1\"><div class=\"card__title\">2016 Toyota HiLux-SR5-Double-Cab-Pick-Up 4x4</div></a></div>" +
                "<div class=\"card__footer\"><a class=\"card--clickable\" href=\"/inventory/cars/2\"><div class=\"card__title\">2018 Toyota RAV4 GX</div><span class=\"card__price\">$28,500</span></a></div>" +
                "</body></html>";

            List<Item> items = new SuttonsDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("RAV4", items[0].Model);
            Assert.Equal("https://www.suttons.com.au/inventory/cars/2", items[0].Url);
        }

        [Fact]
        public void ToyotaUrlHasOneKeywordsAndNoStrayCategory()
        {
            string url = ToyotaDecoder.GetCarUrlFromSearch("", "", "Toyota", "Corolla", "", "", "", "", "Used", "", "", "", "", "", "hybrid");

            Assert.Contains("&sorting=%7CTrue&make=Toyo&", url);
            Assert.Contains("&keywords=hybrid&", url);
            Assert.Equal(url.IndexOf("keywords="), url.LastIndexOf("keywords="));
            Assert.Contains("&year.Maximum=" + System.DateTime.Now.Year + "&", url);
        }

        [Fact]
        public void MercedesCountStateAndBranchWithSpaces()
        {
            Assert.Equal(3, MercDecoder.GetCarFoundCount("<html><body><p>3 Mercedes-Benz Cars found</p></body></html>"));
            Assert.Contains("&state=VIC&", MercDecoder.GetCarUrlFromSearch("", "", "Mercedes-Benz", "", "", "", "", "VIC", "", "", "", "", "", "", ""));

            string html = "<html><body>" +
                "<div class=\"equal-btm\"><ul><li><a href=\"https://shop.mercedes-benz.com/en-au/shop/vehicle/pdp/used/3002\">GLC</a></li><li><span>Location</span> <span>Castle Hill</span></li></ul></div>" +
                "<div class=\"equal-btm\"></div></body></html>";
            List<Item> items = new MercDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("NSW", items[0].Location);
        }

        [Fact]
        public void BmwUrlCarriesTheFiltersAndPageReadsAThreeWordTitle()
        {
            string url = BmwDecoder.GetCarUrlFromSearch("2015", "2019", "BMW", "X1", "", "10000", "50000", "", "", "SUV", "10000", "30000", "automatic", "5", "");
            Assert.Equal("https://usedcars.bmw.com.au/listing?keywords=BMW X1 &priceMin=10000&priceMax=30000&yearMin=2015&yearMax=2019" +
                "&kmMin=10000&kmMax=50000&bodyType=SUV&transmission=automatic&seats=5,5", url);

            string html = "<html><body>" +
                "<h2 title=\"2016 BMW X5-xDrive30d-M-Sport-Pure-Edition Wagon\"><a href=\"https://usedcars.bmw.com.au/listing/1\"></a></h2>" +
                "<h2 title=\"2017 BMW X1\"><a href=\"https://usedcars.bmw.com.au/listing/2\"></a></h2><span class=\"t-large\">$29,990</span>" +
                "</body></html>";
            List<Item> items = new BmwDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2017, items[0].YearInt);
            Assert.Equal("X1", items[0].Model);
            Assert.Equal("", items[0].Badge);
            Assert.Equal("https://usedcars.bmw.com.au/listing/2", items[0].Url);
        }
    }
}
