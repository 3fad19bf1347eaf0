using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PrintInvoice.Tests
{
    [Collection("app")]
    public class PickingListTests
    {
        private readonly AppFixture app;

        public PickingListTests(AppFixture app)
        {
            this.app = app;
        }

        private static PickingListData list(string id, int lines)
        {
            return new PickingListData
            {
                id = id,
                code = "S-" + id,
                delivery_name = "山田 太郎",
                delivery_date = "2026-12-14",
                delivery_method_name = "佐川急便",
                payment_method_name = "代金引換",
                tracking_number = "",
                shipping_order_items = Enumerable.Range(0, lines).Select(i => new PickingListDetailData
                {
                    goods_code = "G" + i,
                    goods_name = "商品" + i,
                    quantity = i + 1,
                    shelf_ary = i == 0 ? new List<Shelf> { new Shelf { shelf_code = "07-01-01" }, new Shelf { shelf_code = "07-01-02" } }
                        : i == 1 ? new List<Shelf>() : i == 2 ? null : new List<Shelf> { new Shelf { shelf_code = "08-02" } },
                }).ToList(),
            };
        }

        [Fact]
        public void PickingListIsPrintedAndReported()
        {
            DateTime since = DateTime.Now;
            using (var client = app.Connect())
            {
                client.Send("print_pickinglist", list("PL-3", 3));
                var reply = client.WaitReply("print_pickinglist_completed", TimeSpan.FromSeconds(120));
                Assert.NotNull(reply);
                Assert.Equal("PL-3", (string)JObject.Parse(reply.message)["id"]);
            }
            string[] printed = AppFixture.WaitPrinted(since, 1);
            Assert.Single(printed);
            Assert.Equal(1, AppFixture.Pages(printed[0]));
            Assert.All(AppFixture.ImageInches(printed[0]), w => Assert.InRange(w, 8.1, 8.4)); // A4 のページが実寸で置かれている
        }

        [Fact]
        public void LongListBreaksIntoPages()
        {
            DateTime since = DateTime.Now;
            using (var client = app.Connect())
            {
                client.Send("print_pickinglist", list("PL-40", 40));
                Assert.NotNull(client.WaitReply("print_pickinglist_completed", TimeSpan.FromSeconds(120)));
            }
            string[] printed = AppFixture.WaitPrinted(since, 1);
            Assert.Single(printed);
            Assert.Equal(2, AppFixture.Pages(printed[0]));
            Assert.All(AppFixture.ImageInches(printed[0]), w => Assert.InRange(w, 8.1, 8.4)); // A4 のページが実寸で置かれている
        }
    }
}
