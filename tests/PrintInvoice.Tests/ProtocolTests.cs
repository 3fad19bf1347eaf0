/*
 * Checks connection handling on the shared form. A session's key is recorded on connect and
 * removed on disconnect. A print command whose delivery_name names another carrier gets no reply
 * and leaves the carrier form untouched.
 */
using Common;
using Sagawa3Wb;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PrintInvoice.Tests
{
    [Collection("app")]
    public class ProtocolTests
    {
        private readonly AppFixture app;

        public ProtocolTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void DisconnectDropsTheSessionKey()
        {
            // The session ids before connecting are saved so the single new id afterward must
            // belong to this client. Single fails if another connection appears at the same
            // moment.
            var before = app.Ui(() => app.Form.session_ary.Keys.ToList());
            var client = app.Connect();
            string id = app.Ui(() => app.Form.session_ary.Keys.Except(before).Single());
            // The static key table is private and is read by reflection; the lock takes the
            // monitor of the dictionary object itself.
            var keys = (IDictionary)typeof(frmProvider).GetField("session_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (keys) Assert.True(keys.Contains(id));

            client.Dispose();
            // The session is removed some time after the socket closes, so the test polls for up
            // to 20 seconds.
            Assert.True(AppFixture.Wait(() => app.Ui(() => !app.Form.session_ary.ContainsKey(id)), 20));
            lock (keys) Assert.False(keys.Contains(id));
            Assert.EndsWith("切断", app.Ui(() => app.Form.log_ary.Last()));
        }

        [Fact]
        public void CommandForAnotherCarrierIsIgnored()
        {
            FrmSagawa3Wb before = app.Ui(() => frmProvider.frm_sagawa3);
            using (var client = app.Connect())
            {
                client.Send("print_sagawa_invoice", new InvoiceListData
                {
                    delivery_name = "ヤマト運輸",
                    payment_name = "クレジットカード",
                    invoice_list_data = new List<InvoiceData> { new InvoiceData { id = "not-sagawa", name1 = "a", name2 = "b", bilname = "", tyomei = "" } },
                });
                // Five seconds of silence counts as no reply.
                Assert.Null(client.WaitAny(c => true, TimeSpan.FromSeconds(5)));
            }
            app.Ui(() =>
            {
                // The same instance, or still null, shows that no new form was opened for the
                // command.
                Assert.Same(before, frmProvider.frm_sagawa3);
                Assert.True(before == null || !AppFixture.Took(before, before.invoice_data_ary, "not-sagawa"));
            });
        }
    }
}
