/*
 * Sends print_pickinglist orders over a back office connection, waits for the completed reply, and
 * then checks the PDF the printer queue wrote: its page count, the printed width of each page
 * image, and whether any ink lies in the bottom margin band.
 */
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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

        /// <summary>
        /// Builds one order with lines rows, where row i has quantity i + 1. Row 0 has two shelves,
        /// row 1 an empty shelf list, and row 2 a null list. Every later row has one shelf, so
        /// list("PL-3", 3) covers only the three unusual cases.
        /// </summary>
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
            // Taken before sending, so PDFs from earlier tests are not counted. Assert.Single also
            // catches a second print of the same order.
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
            // The same order at 40 rows has to spill onto a second page.
            Assert.Equal(2, AppFixture.Pages(printed[0]));
            Assert.All(AppFixture.ImageInches(printed[0]), w => Assert.InRange(w, 8.1, 8.4)); // A4 のページが実寸で置かれている
        }

        // 長いリストは PDF を作るスクリプトが何 tick にもまたがるが、作り直さずに一度だけ印刷して一度だけ返信する。
        // 1 ページ目の下端近く（30 行目）に来た棚番 6 つの背の高い行は、下余白を越えずに次のページへ送られる
        [Fact]
        public void LongListIsBuiltOnceAndTallRowsKeepAboveTheBottomMargin()
        {
            var data = list("PL-1000", 1000);
            // Index 29 is row 30. It gets six shelf codes, 09-01 through 09-06, which makes it
            // taller than the other rows.
            data.shipping_order_items[29].shelf_ary = Enumerable.Range(1, 6).Select(i => new Shelf { shelf_code = "09-0" + i }).ToList();
            DateTime since = DateTime.Now;
            using (var client = app.Connect())
            {
                client.Send("print_pickinglist", data);
                Assert.NotNull(client.WaitReply("print_pickinglist_completed", TimeSpan.FromSeconds(180)));
                // No message of any kind may follow for 20 seconds, so a second completed reply
                // from a rebuilt list would fail here.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(20)));
            }
            string[] printed = AppFixture.WaitPrinted(since, 1);
            Assert.Single(printed);
            Assert.False(InkAtTheBottom(printed[0]));
        }

        // 1 ページ目の画像で、下端から 35pt まで・ページ番号より左（45〜250pt）に線や文字（濃い画素）があるか
        private static bool InkAtTheBottom(string pdf)
        {
            // A unique temporary prefix lets pdfimages write page 1's images as prefix-000.png;
            // the check reads only that first image.
            string prefix = Path.Combine(Path.GetTempPath(), "pl-" + Guid.NewGuid().ToString("N"));
            AppFixture.Run("pdfimages", "-png -f 1 -l 1 \"" + pdf + "\" " + prefix);
            try
            {
                using (var page = new Bitmap(prefix + "-000.png"))
                {
                    // A4 is 595 pt wide, so pt is pixels per point. For a 2480-pixel-wide image,
                    // pt is about 4.17, and the scan covers the bottom 145 pixel rows and columns
                    // 187 to 1041.
                    float pt = page.Width / 595f;
                    for (int y = page.Height - (int)(35 * pt); y < page.Height; y++)
                        for (int x = (int)(45 * pt); x < (int)(250 * pt); x++)
                            if (page.GetPixel(x, y).R < 150) return true;
                }
                return false;
            }
            finally
            {
                // The using block has already disposed the Bitmap, which holds the file open. That
                // lets the delete succeed, and it also runs when the check throws.
                File.Delete(prefix + "-000.png");
            }
        }
    }
}
