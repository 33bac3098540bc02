/*
 * A serializable record for one payment event. It has client timestamps, platform, device, locale
 * and runtime details, and player profile and referral fields. It also has lifetime payment
 * totals, level and currency balances, and the payment's place, net, gross and bank id. No logic
 * runs here. It is filled and serialized elsewhere.
 */
namespace Log
{
    [System.Serializable]
    public class PaymentData
    {
        public long client_date;
        public long client_stamp;

        public string platform;
        public string subplatform;
        public string platform_id;

        public int session_id;

        public string country;
        public string lang;

        public string device;
        public string os;
        public string os_version;
        public string browser;
        public string browser_version;

        public string resolution;
        public string runtime_version;
        public string client_version;
        public string library;

        public string sex;

        public int age;

        public string register_ref;
        public string ad_id;
        public long register_stamp;

        public string session_ref;

        public string inviter_platform_id;
        public string inviter_register_ref;
        public string inviter_register_stamp;

        public int payments_amount;
        public int payments_count;
        public int activation_stamp;

        public int level;
        public int soft;
        public int hard;

        public string place;
        public int net;
        public int gross;

        public int bank_id;
    }
}
