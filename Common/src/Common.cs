/*
 * Defines plain data records for shipping work. An invoice batch carries shared delivery and
 * payment names plus a list of per-invoice address, amount and flag records. A picking list
 * carries order details whose item lines each name one or more shelves. Invoice and picking
 * records can also hold a WebSocketSession reference alongside their data.
 */
using System.Collections.Generic;
using SuperSocket.WebSocket;
using System;

namespace Common
{
    public class InvoiceListData
    {
        public string delivery_name;
        public string payment_name;
        public string nekopos_print_pos;

        public List<InvoiceData> invoice_list_data { get; set; }
    }

    public class InvoiceData
    {
        /// <summary>
        /// The session is marked NonSerialized, so formatters that honor that attribute leave it
        /// out, and it stays null unless code assigns it.
        /// </summary>
        [NonSerialized] public WebSocketSession _session;
    
        public string id { get; set; }
        public string yubin { get; set; }
        public string ken_name { get; set; }
        public string shikugun { get; set; }
        public string tyomei { get; set; }
        public string bilname { get; set; }
        public string name1 { get; set; }
        public string name2 { get; set; }
        public string tel_no { get; set; }
        public string delivery_method_name { get; set; }
        public string payment_method_name { get; set; }
        /// <summary>
        /// Amounts are held as strings, so any arithmetic on total_intax or total needs parsing
        /// first.
        /// </summary>
        public string total_intax { get; set; }
        public string total { get; set; }
        public string src_invoice_no { get; set; }
        public string ret_invoice_no { get; set; }
        public string delivery_date { get; set; }
        public string delivery_time { get; set; }
        /// <summary>
        /// These flags are strings, not bools, so checks compare text values.
        /// </summary>
        public string save_b2_issue { get; set; }
        public string is_fragile { get; set; }
        public string is_need_contact { get; set; }
        public string is_takuhai_box { get; set; }
        public string is_eigyousyodome { get; set; }
        public string original_order_name { get; set; }
    }

    public class Shelf
    {
        public string shelf_code { get; set; }
    }

    public class PickingListDetailData
    {
        /// <summary>
        /// is_secure is an int, unlike the string-typed flags on InvoiceData.
        /// </summary>
        public int is_secure { get; set; }
        public string shipping_code { get; set; }
        public string goods_code { get; set; }
        public string goods_name { get; set; }
        public string goods_option { get; set; }
        public string unit_price_str { get; set; }
        /// <summary>
        /// Each Shelf wraps a single shelf_code, so one item line can list several shelves.
        /// </summary>
        public List<Shelf> shelf_ary { get; set; }
        public int quantity { get; set; }
        public string comment { get; set; }
    }

    public class PickingListData
    {
        [NonSerialized] public WebSocketSession _session;

        public string id { get; set; }
        public string code { get; set; }
        public string name1 { get; set; }
        public string name2 { get; set; }
        public string delivery_name { get; set; }
        public string delivery_date { get; set; }
        public string delivery_time { get; set; }
        public string delivery_method_name { get; set; }
        public string payment_method_name { get; set; }
        public string memo { get; set; }
        public string tracking_number { get; set; }
        public List<PickingListDetailData> shipping_order_items { get; set; }
    }
}
