/*
 * Runs the app's carrier invoice commands from end to end. Each test builds orders, sends them
 * over a client from app.Connect and waits for the completion reply. It then checks the replies
 * against what the portal stub recorded and what the printer stub produced. The helpers re-read
 * the whole stub state on every call, so a lookup made after a command sees its effects. Shipments
 * are matched to orders by search_key1 equal to the order id, and prints are matched to shipments
 * by tracking number.
 */
using BackOffice;
using Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PrintInvoice.Tests
{
    /// <summary>
    /// ヤマト B2 の送り状: すぐ発行、B2 に保存、保存分をまとめて発行。frmProvider に命令を送り、返信・印刷・
    /// 窓口の代役（stubs/portal）が受け取った内容を見る。
    /// </summary>
    [Collection("app")]
    public class YamatoTests
    {
        /// <summary>
        /// The delivery method name picks the flow: the tests expect orders with this name to be
        /// recorded with service_type "7", and orders with the next name with "0" or "2".
        /// </summary>
        private const string mail = "ヤマトメール便";
        private const string takuhai = "ヤマト運輸";
        /// <summary>
        /// Used only for the saved-batch reply, which can take longer than the other commands.
        /// </summary>
        private static readonly TimeSpan job_timeout = TimeSpan.FromSeconds(180);
        private readonly AppFixture app;

        /// <summary>
        /// The fixture is shared by every test in the "app" collection, and xUnit runs the tests of
        /// one collection one at a time. That keeps stub state and printer output from mixing
        /// between tests.
        /// </summary>
        public YamatoTests(AppFixture app)
        {
            this.app = app;
        }

        // 代役の窓口は送り状を検索キー（注文番号）で見分ける。番号は実行ごとに違う（AppFixture.Invoice）
        private static InvoiceData invoice(string id, string delivery, string payment = "クレジットカード", string save = "0")
        {
            // save "0" issues a label at once. Per these tests, "1" only registers the order on
            // the portal's saved list.
            InvoiceData d = AppFixture.Invoice(id, payment);
            d.delivery_method_name = delivery;
            d.save_b2_issue = save;
            return d;
        }

        private static InvoiceListData batch(string pos, params InvoiceData[] invoices)
        {
            // Needs at least one invoice, or indexing throws. The batch-level delivery and payment
            // names come from the first order, so every order in a batch should share them.
            return new InvoiceListData
            {
                delivery_name = invoices[0].delivery_method_name,
                payment_name = invoices[0].payment_method_name,
                nekopos_print_pos = pos,
                invoice_list_data = invoices.ToList(),
            };
        }

        private static JObject portal()
        {
            return JObject.Parse(AppFixture.PortalGet("/_stub/yamato"));
        }

        private static JObject shipment(InvoiceData d, string list = "issued")
        {
            // Returns null when the order is not in that list, which the tests use to prove
            // absence. It throws if two entries share the id.
            return portal()[list].Cast<JObject>().SingleOrDefault(s => (string)s["search_key1"] == d.id);
        }

        private static JObject print_of(JObject label)
        {
            // Takes the latest print whose tracking_nos contain the label's number, and throws if
            // there is none.
            return portal()["prints"].Cast<JObject>().Last(p => p["tracking_nos"].Values<string>().Contains((string)label["tracking_no"]));
        }

        [Fact]
        public void IssueNowPrintsEachLabelWithThePortalsNumber()
        {
            var cod = invoice("YM-COD", takuhai, "代金引換");
            cod.total = "12000";
            cod.total_intax = "13200";
            cod.delivery_date = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            cod.delivery_time = "812";
            var plain = invoice("YM-COD2", takuhai, "代金引換");
            // Taken before sending, so only files printed by this test are counted.
            DateTime since = DateTime.Now;

            List<JObject> replies;
            using (var client = app.Connect())
            {
                replies = AppFixture.SendInvoices(client, "print_yamato_collect_invoice", "print_yamato_collect_invoice_completed", batch("", cod, plain));
            }

            // Each reply carries the portal's tracking number in hyphenated form. The test expects
            // the replies in batch order.
            Assert.Equal(AppFixture.Hyphenated((string)shipment(cod)["tracking_no"]), (string)replies[0]["ret_invoice_no"]);
            Assert.Equal(AppFixture.Hyphenated((string)shipment(plain)["tracking_no"]), (string)replies[1]["ret_invoice_no"]);
            Assert.NotEqual((string)replies[0]["ret_invoice_no"], (string)replies[1]["ret_invoice_no"]);
            string[] printed = AppFixture.WaitPrinted(since, 2);
            Assert.Equal(2, printed.Length);
            Assert.All(printed, f => Assert.All(AppFixture.ImageInches(f), w => Assert.InRange(w, 8.1, 8.4))); // A4 の送り状が実寸で置かれている

            JObject l = shipment(cod);
            // Worked case: total_intax 13200 and total 12000 give amount 13200 and tax_amount
            // 1200. Time "812" is recorded as "0812", the date is sent with slashes, and the print
            // has multi_paper_flg "1".
            Assert.Equal(new[] { "2", "13200", "1200", DateTime.Today.AddDays(3).ToString("yyyy/MM/dd"), "0812", "1" },
                new[] { "service_type", "amount", "tax_amount", "delivery_date", "delivery_time" }.Select(k => (string)l[k])
                    .Append((string)print_of(l)["multi_paper_flg"]));
            l = shipment(plain);
            // With no date or time set, the portal gets an empty date and "0000".
            Assert.Equal(new[] { "1100", "100", "", "0000" }, new[] { "amount", "tax_amount", "delivery_date", "delivery_time" }.Select(k => (string)l[k]));
        }

        [Fact]
        public void SaveRegistersOnB2WithoutALabel()
        {
            var first = invoice("YM-SAVE-1", takuhai, save: "1");
            var second = invoice("YM-SAVE-2", takuhai, save: "1");
            DateTime since = DateTime.Now;

            List<JObject> replies;
            using (var client = app.Connect())
            {
                replies = AppFixture.SendInvoices(client, "print_yamato_takuhai_invoice", "print_yamato_takuhai_invoice_completed", batch("", first, second));
            }

            // A save-only command returns no number, creates no issued entry and prints nothing.
            Assert.All(replies, r => Assert.Null((string)r["ret_invoice_no"]));
            Assert.Equal(new[] { "0", "0" }, new[] { first, second }.Select(d => (string)shipment(d, "saved")["service_type"]));
            Assert.Null(shipment(first));
            Assert.Empty(AppFixture.Printed(since));
        }

        [Fact]
        public void SavedBatchPrintsEveryOrderWithItsNumber()
        {
            var first = invoice("YM-BATCH-1", mail, save: "1");
            var second = invoice("YM-BATCH-2", mail, save: "1");
            using (var client = app.Connect())
            {
                // This step only registers both orders (save "1"), so the saved batch has
                // something to find.
                AppFixture.SendInvoices(client, "print_yamato_invoice", "print_yamato_invoice_completed", batch("2", first, second));
                Assert.NotNull(shipment(second, "saved"));
                // Reset after the save step, so the page count below covers only the batch print.
                DateTime since = DateTime.Now;

                client.Send("print_yamato_saved_invoice", batch("2", first, second));
                // The completion reply's name differs from the command's. Its message is a JSON
                // array of id and ret_invoice_no pairs.
                Reply r = client.WaitReply("print_yamato_save_invoice_ary_completed", job_timeout);
                Assert.NotNull(r);
                var numbers = JArray.Parse(r.message).ToDictionary(d => (string)d["id"], d => (string)d["ret_invoice_no"]);
                Assert.Equal(new[] { first.id, second.id }, numbers.Keys.OrderBy(k => k));
                Assert.Equal(AppFixture.Hyphenated((string)shipment(first)["tracking_no"]), numbers[first.id]);
                Assert.Equal(AppFixture.Hyphenated((string)shipment(second)["tracking_no"]), numbers[second.id]);

                string[] printed = AppFixture.WaitPrinted(since, 1);
                Assert.Single(printed);
                // Both orders come out in one file with one page each.
                Assert.Equal(2, AppFixture.Pages(printed[0]));
            }
            // Issuing from the saved list removes the saved entry and marks the issued one as
            // from_saved.
            Assert.Null(shipment(first, "saved"));
            Assert.True((bool)shipment(first)["from_saved"]);
            Assert.Equal("7", (string)shipment(second)["service_type"]);
            // Start position "2" yields positions 2 through 6 for this batch.
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, print_of(shipment(first))["positions"].Values<int>());
        }

        // 保存していない注文の一括発行は B2 の検索で止まる。スキップでその注文のエラーが返る
        [Fact]
        public void SkipOnAStuckSavedBatchRepliesErrorForItsOrders()
        {
            var d = invoice("YM-UNSAVED", mail);
            using (var client = app.Connect())
            {
                client.Send("print_yamato_saved_invoice", batch("2", d));
                // A predicate that accepts anything still returns null, so no message at all
                // arrived in 30 seconds and the job is stuck.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(30)));
                // Skipping on the provider's form releases the stuck job.
                app.PressSkip(frmProvider.frm_yamato);
                // The error reply names the order that was skipped.
                Reply r = client.WaitReply("print_yamato_invoice_error", TimeSpan.FromSeconds(20));
                Assert.NotNull(r);
                Assert.Equal(d.id, (string)JObject.Parse(r.message)["id"]);
            }
        }

        [Fact]
        public void FormGetsTimeSlotNotesAndNekoposPosition()
        {
            var late = invoice("YM-RULE-LATE", takuhai, "後払い", "1");
            late.delivery_date = "2031-02-03";
            late.delivery_time = "2021";
            late.is_need_contact = "1";
            late.is_takuhai_box = "1";
            late.is_fragile = "1";
            late.original_order_name = "佐藤";
            var noon = invoice("YM-RULE-NOON", takuhai, save: "1");
            noon.delivery_date = "2031-02-04";
            noon.delivery_time = "1214";
            noon.is_takuhai_box = "2";
            noon.is_eigyousyodome = "1";
            var odd = invoice("YM-RULE-ODD", takuhai, save: "1");
            odd.delivery_time = "1719";
            var neko = invoice("YM-RULE-NEKO", mail, "後払い");
            neko.is_need_contact = "1";
            neko.is_eigyousyodome = "1";

            using (var client = app.Connect())
            {
                AppFixture.SendInvoices(client, "print_yamato_takuhai_invoice", "print_yamato_takuhai_invoice_completed", batch("", late, noon, odd));
                AppFixture.SendInvoices(client, "print_yamato_invoice", "print_yamato_invoice_completed", batch("4", neko));
            }

            JObject s = shipment(late, "saved");
            // Expected mapping: time "2021" becomes "1921". The contact, box and forwarding flags
            // are joined into note with commas, is_fragile fills handling_information1, and the
            // requester name goes into consignee_department1.
            Assert.Equal(new[] { "2031/02/03", "1921", "【転送禁止、営業所受け渡し禁止】,配達前要連絡,宅配BOXお届希望", "ワレ物注意", "【佐藤様ご依頼分】" },
                new[] { "delivery_date", "delivery_time", "note", "handling_information1", "consignee_department1" }.Select(k => (string)s[k]));
            s = shipment(noon, "saved");
            // Time "1214" becomes "1416". is_takuhai_box "2" and is_eigyousyodome "1" give
            // different note text from the first order.
            Assert.Equal(new[] { "2031/02/04", "1416", "不在時宅配BOX,商品営業所止め", "", "" },
                new[] { "delivery_date", "delivery_time", "note", "handling_information1", "consignee_department1" }.Select(k => (string)s[k]));
            // Time "1719" is not mapped and falls back to "0000".
            Assert.Equal(new[] { "", "0000" }, new[] { "delivery_date", "delivery_time" }.Select(k => (string)shipment(odd, "saved")[k]));

            s = shipment(neko);
            Assert.Equal(new[] { "7", "配達前要連絡,商品営業所止め", "order_no" }, new[] { "service_type", "note", "search_key_title1" }.Select(k => (string)s[k]));
            // Start position "4" yields positions 4 through 6.
            Assert.Equal(new[] { 4, 5, 6 }, print_of(s)["positions"].Values<int>());
        }
    }
}
