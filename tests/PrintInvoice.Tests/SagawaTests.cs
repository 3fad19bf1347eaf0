/*
 * Drives the carrier's label print and cancel commands through a back office client, then compares
 * the replies, the printed PDFs and the portal's record. The record comes from /_stub/sagawa as
 * JSON, with the lists "labels" and "deleted". Each order gets its own random phone number because
 * label finds the portal's entry by otdkSkTel. Every batch carries the delivery_name that the form
 * for this carrier accepts.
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
    /// 佐川の送り状の発行と取消。frmProvider に命令を送り、返信・印刷・窓口の代役（stubs/portal）が受け取った内容を見る。
    /// </summary>
    [Collection("app")]
    public class SagawaTests
    {
        /// <summary>
        /// Used for the cancel replies.
        /// </summary>
        private static readonly TimeSpan job_timeout = TimeSpan.FromSeconds(180);
        private readonly AppFixture app;

        public SagawaTests(AppFixture app)
        {
            this.app = app;
        }

        // 代役の窓口は送り状を電話番号で見分けるので、実行ごとに違う番号にする
        private static InvoiceData invoice(string id, string payment = "クレジットカード")
        {
            InvoiceData d = AppFixture.Invoice(id, payment);
            // 090 followed by eight digits from 10000000 to 99999998 (the upper bound is
            // exclusive) gives an 11-digit number.
            d.tel_no = "090" + AppFixture.Random.Next(10000000, 99999999);
            return d;
        }

        private static InvoiceListData batch(params InvoiceData[] invoices)
        {
            return new InvoiceListData { delivery_name = "佐川急便", payment_name = "", invoice_list_data = invoices.ToList() };
        }

        private static JObject portal()
        {
            return JObject.Parse(AppFixture.PortalGet("/_stub/sagawa"));
        }

        private static JObject label(InvoiceData d, string list = "labels")
        {
            // Returns null when no entry has the phone number, which lets tests assert that a
            // label is gone. SingleOrDefault throws if two entries share the number.
            return portal()[list].Cast<JObject>().SingleOrDefault(l => (string)l["otdkSkTel"] == d.tel_no);
        }

        private static List<JObject> print(BackOfficeClient client, params InvoiceData[] invoices)
        {
            // The replies come back in the same order as the invoices argument.
            return AppFixture.SendInvoices(client, "print_sagawa_invoice", "print_sagawa_invoice_completed", batch(invoices));
        }

        [Fact]
        public void LabelsPrintWithTheNumbersThePortalIssued()
        {
            var cod = invoice("SG-COD", "代金引換");
            var dated = invoice("SG-DATE");
            // Sets a date three days ahead, a time slot and the fragile flag, so one label of the
            // batch uses these fields.
            dated.delivery_date = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            dated.delivery_time = "14:00-16:00";
            dated.is_fragile = "1";
            DateTime since = DateTime.Now;

            List<JObject> replies;
            using (var client = app.Connect())
            {
                replies = print(client, cod, dated);
            }

            // The portal stores 12 digits and the reply carries them hyphenated, so "123456789012"
            // is compared as "1234-5678-9012".
            Assert.Equal(AppFixture.Hyphenated((string)label(cod)["toiOkjNo"]), (string)replies[0]["ret_invoice_no"]);
            Assert.Equal(AppFixture.Hyphenated((string)label(dated)["toiOkjNo"]), (string)replies[1]["ret_invoice_no"]);
            string[] printed = AppFixture.WaitPrinted(since, 2);
            Assert.Equal(2, printed.Length);
            Assert.All(printed, f => Assert.All(AppFixture.ImageInches(f), w => Assert.InRange(w, 4.9, 5.1))); // 5 インチ幅の送り状が実寸で置かれている
        }

        [Fact]
        public void LabelFormGetsTimeSlotSealsAmountsAndNotes()
        {
            var cod = invoice("SG-RULE-COD", "代金引換");
            cod.total = "12000";
            cod.total_intax = "13200";
            cod.is_need_contact = "1";
            cod.is_takuhai_box = "2";
            cod.is_eigyousyodome = "1";
            var slot = invoice("SG-RULE-SLOT");
            slot.delivery_date = "2031-02-03";
            slot.delivery_time = "12:00-14:00";
            slot.is_fragile = "1";
            var date_only = invoice("SG-RULE-DATE", "後払い");
            date_only.delivery_date = "2031-02-04";

            using (var client = app.Connect())
            {
                // All three orders go in one batch; label then finds each one by its phone number.
                print(client, cod, slot, date_only);
            }

            JObject l = label(cod);
            // The postal code gets a hyphen, the prefecture and city are joined, and the street
            // number is changed to full-width characters.
            Assert.Equal(new[] { "100-0005", "東京都千代田区", "丸の内１－１－１", "山田太郎" },
                new[] { "otdkSkYbn", "otdkSkJsy1", "otdkSkJsy2", "otdkSkNm1" }.Select(k => (string)l[k]));
            // The amount paid on delivery is the tax-inclusive 13,200. The tax, 1,200, is 13,200
            // minus the 12,000 total, written with thousands separators. No time slot gives
            // timezoneKbn "00" and an empty date.
            Assert.Equal(new[] { "1", "13,200", "1,200", "006", "", "", "00", "" },
                new[] { "kesaiBetuKbn", "daibiKin", "naiSyohizeiGaku", "siSeal1", "siSeal2", "siSeal3", "timezoneKbn", "haiSiYmd" }.Select(k => (string)l[k]));
            // The three flags set on this order appear as the first three goods notes, in this
            // order.
            Assert.Equal(new[] { "【配達前に要連絡】", "【不在時は宅配ＢＯＸ】", "【ご注文商品の営業所止め】" },
                new[] { "hinNm1", "hinNm2", "hinNm3" }.Select(k => (string)l["nisugataHinNmData"][0][k]));

            l = label(slot);
            // The slot "12:00-14:00" becomes timezoneKbn "12", and the date's hyphens become
            // slashes. The amount stays empty because this order is not cash on delivery.
            Assert.Equal(new[] { "12", "2031/02/03", "", "005", "008", "" },
                new[] { "timezoneKbn", "haiSiYmd", "siSeal1", "siSeal2", "siSeal3", "daibiKin" }.Select(k => (string)l[k]));
            Assert.Equal("", (string)l["nisugataHinNmData"][0]["hinNm1"]);

            l = label(date_only);
            // A date without a time gives timezoneKbn "00". With this payment method, the order
            // also gets a note in hinNm1.
            Assert.Equal(new[] { "00", "2031/02/04", "004", "" }, new[] { "timezoneKbn", "haiSiYmd", "siSeal2", "siSeal3" }.Select(k => (string)l[k]));
            Assert.Equal("【転送禁止、営業所受け渡し禁止】", (string)l["nisugataHinNmData"][0]["hinNm1"]);
        }

        [Fact]
        public void CancelDeletesTheLabelsOneCommandAfterAnother()
        {
            var first = invoice("SG-CANCEL-1");
            var second = invoice("SG-CANCEL-2");
            using (var client = app.Connect())
            {
                var issued = print(client, first, second);
                foreach (var d in new[] { first, second })
                {
                    // Each cancel uses the number that the portal issued for that order in the
                    // print reply.
                    d.src_invoice_no = (string)issued[d == first ? 0 : 1]["ret_invoice_no"];
                    client.Send("cancel_sagawa_invoice", batch(d));
                    // The next cancel is sent only after this one's completed reply has come back,
                    // so two cancels are never pending together.
                    Reply r = client.WaitReply("cancel_sagawa_invoice_completed", job_timeout);
                    Assert.NotNull(r);
                    Assert.Equal(d.src_invoice_no, (string)JObject.Parse(r.message)["src_invoice_no"]);
                }
            }
            Assert.Null(label(first));
            Assert.Null(label(second));
            // A cancelled label leaves the live list and appears in "deleted" under the same
            // number.
            Assert.Equal(first.src_invoice_no, AppFixture.Hyphenated((string)label(first, "deleted")["toiOkjNo"]));
            Assert.Equal(second.src_invoice_no, AppFixture.Hyphenated((string)label(second, "deleted")["toiOkjNo"]));
        }

        // 番号のない取消は一覧のどの送り状も選ばず、何も消さない。スキップで cancel_sagawa_invoice_error が返る
        [Fact]
        public void CancelWithoutANumberDeletesNothing()
        {
            var d = invoice("SG-NONO");
            using (var client = app.Connect())
            {
                print(client, d);
                d.src_invoice_no = "";
                client.Send("cancel_sagawa_invoice", batch(d));
                // Forty-five seconds with no message shows that the cancel form is waiting rather
                // than replying.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(45)));
                app.PressSkip(frmProvider.frm_sagawa3_cancel);
                Assert.NotNull(client.WaitReply("cancel_sagawa_invoice_error", TimeSpan.FromSeconds(20)));
            }
            // The printed label is still on the portal.
            Assert.NotNull(label(d));
        }

        [Fact]
        public void CancelForAnotherCarrierIsIgnored()
        {
            var d = invoice("SG-NOT");
            d.src_invoice_no = "1234-5678-9012";
            using (var client = app.Connect())
            {
                client.Send("cancel_sagawa_invoice", new InvoiceListData { delivery_name = "ヤマト運輸", invoice_list_data = new List<InvoiceData> { d } });
                // Five seconds of silence counts as no reply.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(5)));
            }
            var form = app.Ui(() => frmProvider.frm_sagawa3_cancel);
            // A null form means no cancel form was ever opened, which also counts as not taking
            // the order.
            Assert.True(form == null || !app.Ui(() => AppFixture.Took(form, form.invoice_data_ary, d.id)));
        }

        // 窓口が配達営業所を引けない住所では送り状作成が進まない。スキップで print_sagawa_invoice_error が返る
        [Fact]
        public void SkipOnAStuckLabelRepliesError()
        {
            var d = invoice("SG-SKIP");
            d.ken_name = "どこか県";
            using (var client = app.Connect())
            {
                client.Send("print_sagawa_invoice", batch(d));
                // Waits until the form exists and its queue is empty, meaning the order has moved
                // off the queue into processing.
                Assert.True(AppFixture.Wait(() => app.Ui(() => frmProvider.frm_sagawa3 != null && frmProvider.frm_sagawa3.invoice_data_ary.Count == 0), 60));
                // Fifteen seconds without a reply shows the label is stuck before the test presses
                // skip.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(15)));
                app.PressSkip(frmProvider.frm_sagawa3);
                Reply r = client.WaitReply("print_sagawa_invoice_error", TimeSpan.FromSeconds(20));
                Assert.NotNull(r);
                // The error reply names the skipped order.
                Assert.Equal(d.id, (string)JObject.Parse(r.message)["id"]);
            }
            // No label was created on the portal.
            Assert.Null(label(d));
        }
    }
}
