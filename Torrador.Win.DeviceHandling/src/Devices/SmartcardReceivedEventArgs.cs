/*
 * Carries the full record read from a smartcard: identity, address, contact details, concession
 * and eligibility flags, health fields and several dates. All record values are public mutable
 * fields, each defaulted to an empty string or DateTime.MinValue. The only constructor takes every
 * value by position and overwrites each default, so after construction each field holds exactly
 * what the caller passed, including null for a null string. Only Device sits behind a property.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class SmartcardReceivedEventArgs : EventArgs
    {
        private Device m_Device;
        public string SmartcardId = "";
        public string CardholderNumber = "";
        public string Surname = "";
        public string Title = "";
        public string Forenames = "";
        public string Initials = "";
        /// <summary>
        /// DateTime.MinValue is the default for every date field. Because DateTime cannot be null,
        /// consumers test against MinValue, not null, when a date may be absent.
        /// </summary>
        public DateTime DOB = DateTime.MinValue;
        public string HouseNumber = "";
        public string Subdwelling = "";
        public string StreetName = "";
        public string Locality = "";
        public string PostTown = "";
        public string County = "";
        public string Postcode = "";
        /// <summary>
        /// AddressValid is held as text, like Student, Unemployed and AgeVerified, so these
        /// flag-like values are whatever strings the raiser supplies, with no bool conversion here.
        /// </summary>
        public string AddressValid = "";
        public string District = "";
        public string HomeTel = "";
        public string WorkTel = "";
        public string MobileTel = "";
        public string Email = "";
        public string Privacy = "";
        public string Name = "";
        public string Authority = "";
        public string Concession = "";
        public string Gender = "";
        public string GenderCode = "";
        public string Resident = "";
        public string EthnicCode = "";
        public string Password = "";
        public string Ethnicity1 = "";
        public string Ethnicity2 = "";
        public string Notes = "";
        public string AuthLevel = "";
        /// <summary>
        /// VerifiedDate, ExpiryDate and the four eligibility expiry dates below are independent.
        /// Nothing here links an expiry date to its flag, for example StudentExpiryDate to Student.
        /// </summary>
        public DateTime VerifiedDate = DateTime.MinValue;
        public DateTime ExpiryDate = DateTime.MinValue;
        public string AgeVerified = "";
        public string Student = "";
        public string SpecialNeedsCode = "";
        public string MobilityCode = "";
        public string Unemployed = "";
        public string IncomeLevelCode = "";
        public DateTime StudentExpiryDate = DateTime.MinValue;
        public DateTime MobilityExpiryDate = DateTime.MinValue;
        public DateTime UnemploymentExpiryDate = DateTime.MinValue;
        public DateTime IncomeLevelExpiryDate = DateTime.MinValue;
        public string Allergies = "";
        public string Bloodgroup = "";
        public string SeriousIllness = "";
        public string NHSNumber = "";
        public string Practice = "";


        /// <summary>
        /// The constructor has 51 parameters matched only by position: the device, 7 DateTime
        /// values and 43 strings, many of them side by side. Swapping two adjacent strings still
        /// compiles and silently puts data in the wrong field. The assignments below follow the
        /// parameter order one for one, which is where to check the mapping when the signature
        /// changes.
        /// </summary>
        public SmartcardReceivedEventArgs(Device device,string barcodenumber,string cardholdernumber,string surname,string title,string forenames,string initials,DateTime dob,string housenumber,string subdwelling,string streetname,string locality,string posttown,string county,string postcode,string addressvalid,string district,string hometel,string worktel,string mobiletel,string email,string privacy,string name,string authority,string concession,string gender,string gendercode,string resident,string ethniccode,string password,string ethnicity1,string ethnicity2,string notes,string authlevel,DateTime verifieddate,DateTime expirydate,string ageverified,string student,string specialneedscode,string mobilitycode,string unemployed,string incomelevelcode,DateTime studentexpirydate,DateTime mobilityexpirydate,DateTime unemploymentexpirydate,DateTime incomelevelexpirydate,string allergies,string bloodgroup,string seriousillness,string nhsnumber,string practice)
        {
            m_Device = device;
            // The card id comes from the barcodenumber parameter, whose name differs from the
            // field; keep this pairing if the arguments are reordered.
            SmartcardId = barcodenumber;
            CardholderNumber = cardholdernumber;
            Surname = surname;
            Title = title;
            Forenames = forenames;
            Initials = initials;
            DOB = dob;
            HouseNumber = housenumber;
            Subdwelling = subdwelling;
            StreetName = streetname;
            Locality = locality;
            PostTown = posttown;
            County = county;
            Postcode = postcode;
            AddressValid = addressvalid;
            District = district;
            HomeTel = hometel;
            WorkTel = worktel;
            MobileTel = mobiletel;
            Email = email;
            Privacy = privacy;
            Name = name;
            Authority = authority;
            Concession = concession;
            Gender = gender;
            GenderCode = gendercode;
            Resident = resident;
            EthnicCode = ethniccode;
            Password = password;
            Ethnicity1 = ethnicity1;
            Ethnicity2 = ethnicity2;
            Notes = notes;
            AuthLevel = authlevel;
            VerifiedDate = verifieddate;
            ExpiryDate = expirydate;
            AgeVerified = ageverified;
            Student = student;
            SpecialNeedsCode = specialneedscode;
            MobilityCode = mobilitycode;
            Unemployed = unemployed;
            IncomeLevelCode = incomelevelcode;
            StudentExpiryDate = studentexpirydate;
            MobilityExpiryDate = mobilityexpirydate;
            UnemploymentExpiryDate = unemploymentexpirydate;
            IncomeLevelExpiryDate = incomelevelexpirydate;
            Allergies = allergies;
            Bloodgroup = bloodgroup;
            SeriousIllness = seriousillness;
            NHSNumber = nhsnumber;
            Practice = practice;

        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }
    }
}
