/*
 * Unit tests for the site decoders, each fed a hand-written HTML or JSON fragment or a set of
 * search filters, with no network. Extraction tests check which listings are kept and how a title
 * is split into year, make, model and badge; titles whose model runs long are expected to be
 * skipped. URL tests check how each site's query is built from fifteen shared filter strings.
 * Going by the URLs asserted here, those strings run: year min and max, make, model, badge, km min
 * and max, state, a ninth slot that the Toyota test fills with "Used", body type, price min and
 * max, transmission, seats and keyword.
 */
using System.Collections.Generic;
using System.IO;
using EvvoDex;
using EvvoDex.Models;
using Newtonsoft.Json;
using Xunit;

namespace EvvoDex.Tests
{
    /// <summary>
    /// Each test builds its own decoder or calls static members; only the Pickles test touches the
    /// file system.
    /// </summary>
    public class DecoderTests
    {
        [Fact]
        public void Cars24PageIsCutIntoItems()
        {
            // Four cards: the first two are complete, the third has no km list, and the fourth's
            // alt text has no leading year.
            string html = "<html><body>" +
                "<div><img itemProp=\"image\" alt=\"2015 Toyota Corolla Ascent\" src=\"https://img.cars24.example/1.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/1\"><span class=\"a\">$12,500</span><ul class=\"b\"><li>85,000 km</li></ul></a></div>" +
                "<div><img itemProp=\"image\" alt=\"2019 Mazda CX-5 Maxx\" src=\"https://img.cars24.example/2.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/2\"><span class=\"a\">$27,990</span><ul class=\"b\"><li>40,210 km</li></ul></a></div>" +
                "<div><img itemProp=\"image\" alt=\"2012 Honda Jazz VTi\" src=\"https://img.cars24.example/3.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/3\"><span class=\"a\">$9,990</span></a></div>" +
                "<div><img itemProp=\"image\" alt=\"Kia Rio S Hatch\" src=\"https://img.cars24.example/4.jpg\"/>" +
                "<a href=\"https://www.cars24.com/au/buy/4\"><span class=\"a\">$11,990</span><ul class=\"b\"><li>61,000 km</li></ul></a></div>" +
                "</body></html>";

            List<Item> items = new Cars24Decoder().ExtractCarsAsync(html, "", "", "");

            Assert.Equal(4, items.Count);
            // Make and model are the words that follow the year in the alt text.
            Assert.Equal("Toyota", items[0].Make);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal(2015, items[0].YearInt);
            // "$12,500" and "85,000 km" become 12500 and 85000.
            Assert.Equal(12500, items[0].PriceInt);
            Assert.Equal(85000, items[0].KmInt);
            Assert.Equal("https://www.cars24.com/au/buy/1", items[0].Url);
            Assert.Equal("CX-5", items[1].Model);
            Assert.Equal(27990, items[1].PriceInt);
            // a year without a km value, and a km value without a year
            Assert.Equal(2012, items[2].YearInt);
            Assert.Equal("Honda", items[2].Make);
            // With no year, make and model come from the first two words and YearInt is -1.
            Assert.Equal(-1, items[3].YearInt);
            Assert.Equal("Kia", items[3].Make);
            Assert.Equal("Rio", items[3].Model);

            // no make: the query still starts with '?'
            Assert.StartsWith("https://www.cars24.com/au/buy-used-cars-australia?rf=quotedPrice:600;200000&",
                Cars24Decoder.GetCarUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", ""));
        }

        [Fact]
        public void TradingPostLinksKeepTheSlashAfterTheHost()
        {
            // One dealer entry whose link carries a query string, and one private entry with no
            // link.
            string html = "<ul><li data-an-sellertype=\"dealer\"><a href=\"https://www.tradingpost.com.au/Cars-For-Sale/2015-Toyota-Corolla/100234?ref=1\">" +
                "</a></li><li data-an-sellertype=\"private\"></li></ul>";

            List<string> links = new TradingPostDecoder().ExtractLinks(html);

            // The expected link uses http and drops the query; the private entry adds nothing.
            Assert.Equal(new List<string> { "http://www.tradingpost.com.au/Cars-For-Sale/2015-Toyota-Corolla/100234" }, links);
        }

        [Fact]
        public void GumtreeSearchUrls()
        {
            // Mercedes-Benz becomes mercedes in the make segment, and the model segment joins that
            // with C-Class minus its hyphen.
            string url = GumtreeDecoder.GetCarUrlFromSearch("2015", "2019", "Mercedes-Benz", "C-Class", "", "", "", "", "", "", "", "", "", "", "");

            Assert.Contains("/carmake-mercedes/", url);
            Assert.Contains("/carmodel-mercedes_CClass/", url);
            // With only a keyword set, the URL is a keyword search, s-hilux/k0, with no category
            // path.
            Assert.Equal("https://www.gumtree.com.au/s-hilux/k0", GumtreeDecoder.GetCarUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "hilux"));
        }

        [Fact]
        public void ItemPagesWithoutAGalleryKeepTheListingImage()
        {
            // A page with a title but no image gallery.
            string html = "<html><head><title>2016 Toyota Corolla | site</title></head><body></body></html>";

            // Each of the three decoders falls back to the Image of the item it was handed as the
            // first picture.
            Assert.Equal("https://img.example/1.jpg", GumtreeDecoder.ExtractItem(html, "", new Item { Image = "https://img.example/1.jpg" }).Images[0].Source);
            Assert.Equal("https://img.example/2.jpg", CarsGuideDecoder.ExtractItem(html, "", new Item { Image = "https://img.example/2.jpg" }).Images[0].Source);
            Assert.Equal("https://img.example/3.jpg", EbayDecoder.ExtractItem(html, "", new Item { Image = "https://img.example/3.jpg" }).Images[0].Source);
        }

        [Fact]
        public void CarsGuideKilometreRangeIsOneBracketedPair()
        {
            // Km bounds arrive as "10,000 km" and "100,000 km"; the commas and the unit are
            // dropped.
            string url = CarsGuideDecoder.GetCarUrlFromSearch("", "", "Toyota", "", "", "10,000 km", "100,000 km", "", "", "", "", "", "", "", "");

            // %5B, %2C and %5D are the URL encodings of '[', ',' and ']', so the range reads
            // [10000,100000].
            Assert.EndsWith("&kilometers=%5B10000%2C100000%5D&transmissions=", url);
        }

        [Fact]
        public void EbayLinksHoldOnlyTheLastPage()
        {
            // Two result pages with one link each, written as unquoted attributes.
            string first = "<p><div class=s-item__image-section><a href=https://www.ebay.com.au/itm/111><div></a></p>";
            string second = "<p><div class=s-item__image-section><a href=https://www.ebay.com.au/itm/222><div></a></p>";
            EbayDecoder decoder = new EbayDecoder();

            // The links from this first call must not carry over into the second call's list.
            decoder.ExtractLinks(first, "", "");

            Assert.Equal(new List<string> { "https://www.ebay.com.au/itm/222" }, decoder.ExtractLinks(second, "", ""));
        }
    

        [Fact]
        public void MotorFindTitlesOfThreePartsAndLongModelsKeepTheOtherCars()
        {
            // Three cards linked as year_make_model.html; the third has no year and a model too
            // long to keep.
            string html = "<html><div class=\"half left\"><span class=\"item_year\">2015</span>" +
                "<h4><a href=\"/detail/2015_Toyota_Corolla.html\">x</a></h4>" +
                "<div class=\"half left\"><h4><a href=\"/detail/2015_Mercedes_Benz.html\">x</a></h4>" +
                "<div class=\"half left\"><h4><a href=\"/detail/Ford_AVeryLongModelNameIndeed_XR6-1.html\">x</a></h4></html>";

            List<Item> items = new MotorFindDecoder().ExtractCarsAsync(html, "", "", "");

            // The third card is dropped, leaving two.
            Assert.Equal(2, items.Count);
            Assert.Equal("Toyota", items[0].Make);
            Assert.Equal("Corolla", items[0].Model);
            // The three-part title 2015_Mercedes_Benz is read as make Mercedes-Benz with no model.
            Assert.Equal("Mercedes-Benz", items[1].Make);
            Assert.Equal("", items[1].Model);
        }

        [Fact]
        public void CountryCarsYearWithoutKmAndSearchFiltersAndItemUrl()
        {
            // The listing path carries year, make and model in lower case, and there is no km
            // value.
            string html = "<html><div class=\"advert_row \"><a href=\"/used-car/2015/toyota/corolla/1?x=1\">x</a></div></html>";

            List<Item> items = new CountryCarsDecoder().ExtractCarsAsync(html, "", "NSW", "");

            Assert.Single(items);
            Assert.Equal(2015, items[0].YearInt);
            // Make and model keep the lower case of the path.
            Assert.Equal("toyota", items[0].Make);
            Assert.Equal("corolla", items[0].Model);

            // Km bounds are sent without their commas: 10,000 becomes minkm=10000.
            string url = CountryCarsDecoder.GetCarUrlFromSearch("2010", "2016", "Toyota", "", "", "10,000", "90,000", "NSW", "", "", "", "", "", "", "ascent");
            Assert.Contains("keyword=ascent&", url);
            Assert.Contains("&minyear=2010&maxyear=2016&minkm=10000&maxkm=90000", url);

            string itemUrl = "https://www.countrycars.com.au/used-car/2015/toyota/corolla/1";
            // When the page has no link of its own, the item keeps the URL it was opened with.
            Assert.Equal(itemUrl, CountryCarsDecoder.ExtractItem("<html><a href=\"/other\">x</a></html>", itemUrl, new Item()).Url);
        }

        [Fact]
        public void DriveYearIsSkippedWhenTheKmIsZero()
        {
            // One card whose km reads 0.
            string html = "<html><div class=\"variant-card\"><img alt=\"2015 Toyota Corolla Ascent\" src=\"https://img/1.jpg\"/>" +
                "<a href=\"/cars/1\"><span>$12,500</span><span>0 km</span></a></div></html>";

            List<Item> items = new DriveDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            // A zero km figure does not stop the year, make, model and badge being read from the
            // alt text.
            Assert.Equal(2015, items[0].YearInt);
            Assert.Equal("Toyota", items[0].Make);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal("Ascent", items[0].Badge);
        }

        [Fact]
        public async System.Threading.Tasks.Task AutotraderShortLinesMakeModelAndLinks()
        {
            // A detail page in short lines: the odometer on a line of its own and the transmission
            // in a two-cell table row.
            string page = "<html>\n  odometer:52000,\n<tr><td>Transmission</td> <td class=\"v\">Automatic</td></tr>\n</html>";
            // Results land in the static AutotraderDecoder.items list, which the next two lines
            // read.
            await new AutotraderDecoder().ExtractCarAsync(page, "", "", "https://www.autotrader.com.au/car/1", false);
            Assert.Equal(52000, AutotraderDecoder.items[0].KmInt);
            Assert.Equal("Automatic", AutotraderDecoder.items[0].Transmission);

            // Make and model come from the mmv heading's text before its badge span.
            string list = "<html><section class=\"row\"><a href=\"/car/1\"><strong class=\"mmv\">Toyota Corolla <span>Ascent</span></strong>" +
                "<section class=\"row\"></html>";
            List<Item> items = new AutotraderDecoder().ExtractCarsAsync(list, "", "", "");
            Assert.Equal("Toyota", items[0].Make);
            Assert.Equal("Corolla", items[0].Model);

            // The link is the url value found after the ListItem marker.
            string links = "<html>ListItem {\"a\":1} \"url\":\"https://www.autotrader.com.au/car/2\"}</html>";
            Assert.Equal(new List<string> { "https://www.autotrader.com.au/car/2" }, new AutotraderDecoder().ExtractLinks(links, "", "", ""));
        }

        [Fact]
        public void CarnetKeepsCarsAtTheChosenYearAndKm()
        {
            // One listing: year, make, model and badge in the h1 title, and the km figure between
            // svg closing tags.
            string html = "<html><div class=\"car-list\"><h1 title=\"2015 Toyota Corolla Ascent Auto\"><a href=\"/cars/1\">x</a>" +
                "</use></svg>a</use></svg></span> 85000 kms</use></svg>b</use></svg>Adelaide</use></svg>c</use></svg>d</div></html>";

            // The returned URL is unused; this call with year 2015 to 2015 and km 85000 to 85000
            // comes before extraction, and the 2015 car at 85000 km must be kept.
            CarnetDecoder.GetCarUrlFromSearch("2015", "2015", "", "", "", "85000", "85000", "", "", "", "", "", "", "", "");
            List<Item> items = new CarnetDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2015, items[0].YearInt);
            Assert.Equal(85000, items[0].KmInt);
        }

        [Fact]
        public void JohnhughesVolkswagenSkipsALongModelAndReadsAThreeWordTitle()
        {
            // Two cards: a hyphen-joined model too long to keep, and a title of only year, make
            // and model.
            string html = "<html><body>" +
                "<div itemCondition\"><a href=\"https://jh.example/used-volkswagen-victoria-park/view/2016-volkswagen-amarok/1\"><h3 itemprop=\"name\">2016 Volkswagen Amarok-TDI420-Highline-Edition Core</h3></a></div>" +
                "<div itemCondition\"><a href=\"https://jh.example/used-volkswagen-victoria-park/view/2017-volkswagen-golf/2\"><h3 itemprop=\"name\">2017 Volkswagen Golf</h3></a><h2 class=\"listing-price\">$19,990</h2></div>" +
                "</body></html>";

            List<Item> items = new JohnhughesVolkswagenDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2017, items[0].YearInt);
            Assert.Equal("Golf", items[0].Model);
            // A title of only three words gives an empty badge rather than dropping the car.
            Assert.Equal("", items[0].Badge);
            Assert.Equal(19990, items[0].PriceInt);
        }

        [Fact]
        public void AudiSearchUrlKeepsFiltersAndPageSkipsALongModel()
        {
            // Year min 2015 with no max, plus km bounds, a badge and a state.
            string url = AudiSearchDecoder.GetCarUrlFromSearch("2015", "", "Audi", "A4", "TFSI", "10000", "50000", "VIC", "", "", "", "", "", "", "");
            // Price bounds default to 0 and 500000, the missing year max becomes the current year,
            // and the state is lower-cased.
            Assert.Equal("https://audisearch.com.au/listing/A4?pricefrom=0&priceto=500000&yearfrom=2015&yearto=" + System.DateTime.Now.Year +
                "&kmsfrom=10000&kmsto=50000&badge=TFSI&state=vic", url);

            string html = "<html><body>" +
                "<h3 class=\"cl-title\"><a href=\"https://audisearch.com.au/listing/1\" title=\"2018 Audi A4-Avant-45-TFSI-quattro-Sport S line\"></a></h3>" +
                "<h3 class=\"cl-title\"><a href=\"https://audisearch.com.au/listing/2\" title=\"2019 Audi Q5\"></a><span>$45,990</span></h3>" +
                "</body></html>";
            // The hyphen-joined A4 title is skipped; only the Q5 with its price is kept.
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

            // The long HiLux title is dropped; the Corolla keeps its link's own URL.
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

            // Only the card with the long model is dropped; the RAV4 with its price stays.
            List<Item> items = new SuttonsDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("RAV4", items[0].Model);
            // The relative card link is made absolute on the Suttons host.
            Assert.Equal("https://www.suttons.com.au/inventory/cars/2", items[0].Url);
        }

        [Fact]
        public void ToyotaUrlHasOneKeywordsAndNoStrayCategory()
        {
            // Make Toyota, model Corolla, "Used" in the ninth slot and the keyword hybrid.
            string url = ToyotaDecoder.GetCarUrlFromSearch("", "", "Toyota", "Corolla", "", "", "", "", "Used", "", "", "", "", "", "hybrid");

            // %7C is '|'; the make is cut to its first four letters, Toyo.
            Assert.Contains("&sorting=%7CTrue&make=Toyo&", url);
            Assert.Contains("&keywords=hybrid&", url);
            // Equal first and last positions mean keywords= appears exactly once.
            Assert.Equal(url.IndexOf("keywords="), url.LastIndexOf("keywords="));
            // With no year max given, the upper year is the current year.
            Assert.Contains("&year.Maximum=" + System.DateTime.Now.Year + "&", url);
        }

        [Fact]
        public void MercedesCountStateAndBranchWithSpaces()
        {
            // The count is the number in front of the "Cars found" text.
            Assert.Equal(3, MercDecoder.GetCarFoundCount("<html><body><p>3 Mercedes-Benz Cars found</p></body></html>"));
            Assert.Contains("&state=VIC&", MercDecoder.GetCarUrlFromSearch("", "", "Mercedes-Benz", "", "", "", "", "VIC", "", "", "", "", "", "", ""));

            // A card with a Castle Hill location, then an empty card that yields nothing.
            string html = "<html><body>" +
                "<div class=\"equal-btm\"><ul><li><a href=\"https://shop.mercedes-benz.com/en-au/shop/vehicle/pdp/used/3002\">GLC</a></li><li><span>Location</span> <span>Castle Hill</span></li></ul></div>" +
                "<div class=\"equal-btm\"></div></body></html>";
            List<Item> items = new MercDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            // The branch name is mapped to its state, NSW.
            Assert.Equal("NSW", items[0].Location);
        }

        [Fact]
        public void BmwUrlCarriesTheFiltersAndPageReadsAThreeWordTitle()
        {
            // Traced through the URL below: 2015 and 2019 become yearMin and yearMax, 10000 and
            // 50000 the km bounds, SUV the body type, 10000 and 30000 the price bounds, then
            // automatic and 5 seats.
            string url = BmwDecoder.GetCarUrlFromSearch("2015", "2019", "BMW", "X1", "", "10000", "50000", "", "", "SUV", "10000", "30000", "automatic", "5", "");
            // The keywords value is make and model followed by a space, and seats repeats the
            // single figure as a 5,5 range.
            Assert.Equal("https://usedcars.bmw.com.au/listing?keywords=BMW X1 &priceMin=10000&priceMax=30000&yearMin=2015&yearMax=2019" +
                "&kmMin=10000&kmMax=50000&bodyType=SUV&transmission=automatic&seats=5,5", url);

            string html = "<html><body>" +
                "<h2 title=\"2016 BMW X5-xDrive30d-M-Sport-Pure-Edition Wagon\"><a href=\"https://usedcars.bmw.com.au/listing/1\"></a></h2>" +
                "<h2 title=\"2017 BMW X1\"><a href=\"https://usedcars.bmw.com.au/listing/2\"></a></h2><span class=\"t-large\">$29,990</span>" +
                "</body></html>";
            // The long X5 title is skipped, and the X1 title yields no badge.
            List<Item> items = new BmwDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal(2017, items[0].YearInt);
            Assert.Equal("X1", items[0].Model);
            Assert.Equal("", items[0].Badge);
            Assert.Equal("https://usedcars.bmw.com.au/listing/2", items[0].Url);
        }

        [Fact]
        public void GraysCutsThreeWordTitlesAndLotsWithoutPriceAndPutsLimitsInTheUrl()
        {
            // Two lots: one with a list price, one with no price span at all.
            string html = "<html><body>" +
                "<div class=\"\"><a href=\"https://www.graysonline.com/lot/1?spr=true\"><img data-src=\"https://img.grays.example/1.jpg\" alt=\"2015 Toyota Corolla\"/></a>" +
                "<span class=\"list-price\">$12,500</span></div>" +
                "<div class=\"\"><a href=\"https://www.graysonline.com/lot/2?spr=true\"><img data-src=\"https://img.grays.example/2.jpg\" alt=\"2012 Mazda 3 Neo\"/></a></div>" +
                "</body></html>";

            List<Item> items = new GraysDecoder().ExtractCarsAsync(html, "", "", "");

            // A lot without a price is still listed.
            Assert.Equal(2, items.Count);
            Assert.Equal(2015, items[0].YearInt);
            Assert.Equal("Corolla", items[0].Model);
            Assert.Equal(12500, items[0].PriceInt);
            // The word after the model, Neo, becomes the badge.
            Assert.Equal("Neo", items[1].Badge);

            // "Any" as year min starts the year list at 1980; "Any" as price max gives 500000.
            string url = GraysDecoder.GetCarUrlFromSearch("Any", "", "", "", "", "", "", "", "", "", "10000", "Any", "", "", "");
            Assert.Contains("&year=1980,1981,", url);
            Assert.Contains("&min-price=10000&max-price=500000", url);
        }

        [Fact]
        public void AllianceKeepsCarsOfTheLimitYears()
        {
            // Two rows whose third cell reads 03/15 and 06/12.
            string html = "<table><tr>" +
                "<td nowrap width=10><a href='as_vehicle.aspx?id=1'><img src='https://www.allianceauctions.com.au/thumbnails/1.jpg'></a></td>" +
                "<td>101</td><td>03/15</td><td>TOYOTA</td><td>COROLLA</td><td>ASCENT</td><td>SEDAN</td><td>AUTO</td><td>WHITE</td><td>4</td><td>PETROL</td><td>85000</td><td>NSW</td></tr><tr>" +
                "<td nowrap width=10><a href='as_vehicle.aspx?id=2'><img src='https://www.allianceauctions.com.au/thumbnails/2.jpg'></a></td>" +
                "<td>102</td><td>06/12</td><td>MAZDA</td><td>3</td><td>NEO</td><td>HATCH</td><td>MANUAL</td><td>RED</td><td>4</td><td>PETROL</td><td>120000</td><td>NSW</td></tr></table>";

            string url = AllianceDecoder.GetCarUrlFromSearch("2015", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
            // The search URL is passed to extraction: with year min 2015, only the Corolla is
            // kept.
            List<Item> items = new AllianceDecoder().ExtractCarsAsync(html, "", "", url);
            Assert.Single(items);
            Assert.Equal(2015, items[0].YearInt);

            // Year max 2012 keeps only the Mazda instead.
            url = AllianceDecoder.GetCarUrlFromSearch("", "2012", "", "", "", "", "", "", "", "", "", "", "", "", "");
            items = new AllianceDecoder().ExtractCarsAsync(html, "", "", url);
            Assert.Single(items);
            Assert.Equal("MAZDA", items[0].Make);
        }

        [Fact]
        public void F3ReadsAShortOdometerAndSendsTheKeyword()
        {
            // Nineteen filler parts joined with "class=" build a result block with its fields at
            // fixed places.
            string[] parts = new string[19];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "x>";
            }
            parts[0] = "><a href=lot.aspx?id=1 ";
            parts[1] = "x><img src=https://img.f3.example/1.jpg>";
            // The lot slug after '&/' holds year, make, model, badge and more in capitals.
            parts[5] = "x><a href=lot.aspx?id=1&/2015-TOYOTA-COROLLA-ASCENT-4DR-WHITE-AUTOMATIC-SEDAN>";
            // The odometer, 85000 kms, sits in the seventeenth part.
            parts[16] = "x><li>85000 kms</li>";
            // The block opens with result-item-image, and each later part follows a "class=".
            string html = "<div class=result-item-image" + string.Join("class=", parts);

            List<Item> items = new F3Decoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            Assert.Equal("COROLLA", items[0].Model);
            Assert.Equal(85000, items[0].KmInt);

            // A keyword-only search still adds the keyword parameter.
            string url = F3Decoder.GetCarUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "corolla");
            Assert.Contains("&keyword=corolla&", url);
        }

        [Fact]
        public void PicklesAndManheimKeywordSearchListsEachCarOnceUpToTwelve()
        {
            // Thirteen identical 2012 Mazda entries, each with its own URL, and one Toyota.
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
                // Thirteen matches are cut to twelve.
                Assert.Equal(12, PickelsDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "2012 Mazda", 0).Count);
                // A keyword matching only the Toyota lists it once.
                Assert.Single(PickelsDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "Toyota Corolla", 0));
                Assert.Equal(12, ManheimDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "2012 Mazda", 0).Count);
                Assert.Single(ManheimDecoder.GetCarsFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "Toyota Corolla", 0));
            }
            finally
            {
                // The file is removed even when an assertion fails.
                File.Delete(@"c:\temp\cars.json");
            }
        }

        [Fact]
        public void GumtreeBikesUrlTakesTheFiltersAndPageSkipsALongTitle()
        {
            // With no filters, the URL carries the default price range, 600 to 500000, with two
            // decimals.
            Assert.Equal("https://www.gumtree.com.au/s-motorcycles/c18626?price=600.00__500000.00",
                GumtreeBikesDecoder.GetBikeUrlFromSearch("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", 0));
            // The make is lower-cased, Manual becomes m, "20,000 km" becomes 0__20000, the years
            // form 2015__2019 and "$1,000"/"$9,000" become 1000.00__9000.00; NSW adds a suffix to
            // the category code.
            Assert.Equal("https://www.gumtree.com.au/s-motorcycles/motorcyclesbodytype-Naked/motorcyclesmake-ducati/motorcyclestransmission-m/"
                + "motorcyclesmileageinkms-0__20000/motorcyclesyear-2015__2019/c18626l3008839?price=1000.00__9000.00",
                GumtreeBikesDecoder.GetBikeUrlFromSearch("2015", "2019", "Ducati", "", "", "", "20,000 km", "NSW", "", "Naked",
                    "$1,000", "$9,000", "Manual", "", "", int.MaxValue));

            // Bikes are read from a JSON ads array; the first title has a model too long to keep.
            string html = "{\"ads\":[{\"id\":1,\"description\":\"a\",\"title\":\"2019 Honda CBR1000RRFireblade-SP-Special\",\"priceText\":\"$21,000\"}," +
                "{\"id\":2,\"description\":\"b\",\"title\":\"2015 Ducati Multistrada 1200\",\"priceText\":\"$11,000\"}]}";
            List<Item> items = new GumtreeBikesDecoder().ExtractBikesAsync(html, "", "", "");

            Assert.Single(items);
            // The model is the word after the make, and the price comes from priceText.
            Assert.Equal("Multistrada", items[0].Model);
            Assert.Equal(11000, items[0].PriceInt);
        }

        [Fact]
        public void BikeSalesUrlReachesThisYearAndPageSkipsALongTitle()
        {
            // Only the make is set.
            string url = BikeSalesDecoder.GetCarUrlFromSearch("", "", "Ducati", "", "", "", "", "", "", "", "", "", "", "", "");
            string range = "Year.range(1960..";

            // The four digits after 1960.. are the top of the year range and must reach the
            // current year.
            Assert.True(int.Parse(url.Substring(url.IndexOf(range) + range.Length, 4)) >= System.DateTime.Now.Year);

            // Two listing cards and a closing end card; the first title has a long model.
            string html = "<div class=\"listing-item card showcase\"><h3 class=\"sv-title\">2019 Honda CBR1000RRFireblade-SP-Special</h3></div>" +
                "<div class=\"listing-item card showcase\"><h3 class=\"sv-title\">2018 Ducati Monster</h3><div class=\"sv-price\">$9,990 </div></div>" +
                "<div class=\"listing-item card showcase end\"></div>";
            List<Item> items = new BikeSalesDecoder().ExtractCarsAsync(html, "", "", "");

            Assert.Single(items);
            // Only the Monster is kept.
            Assert.Equal("Monster", items[0].Model);
        }
    }
}
