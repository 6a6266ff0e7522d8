/*
 * Pulls Highrise people over HTTP into a DataTableStore. GetDataTable first loads every company
 * page into the Companies dictionary, then requests people pages by offset and walks each XML page
 * with XmlTreeWalker. ReadPeople turns each person element into a PersonModel through ReadPerson
 * and its helpers, then copies the mapped properties into a new row by reflection. Companies must
 * be filled before people are read, because ReadPerson copies a person's company name and work
 * address from it by company id. Each Read* callback returns nonzero once it has moved the reader
 * past an element, which tells the walker not to read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using Belverel.DataSync;
using System.Data;
using System.Web;

namespace Belverel._37Signals.Provider.Highrise
{
    class HighrisePersonProvider : I37Provider
    {
        /// <summary>
        /// Company id to company. GetDataTable replaces it on each call before any person is read,
        /// and ReadPerson looks up company-id values here.
        /// </summary>
        private Dictionary<int, CompanyModel> Companies;

        public string Url { get; set; }
        public string ApiKey { get; set; }
        public string Tag { get; set; }
        public DataSchema SchemaMap { get; set; }
        public DataSchemaSide Side { get; set; }

        /// <summary>
        /// Appends rows to dt and returns the same instance. Url, ApiKey, SchemaMap and Side must
        /// be set first; Tag may be empty.
        /// </summary>
        public DataTableStore GetDataTable(DataTableStore dt)
        {            
            int offset = 0;
            
            XmlTreeWalker<DataTableStore> walker = new XmlTreeWalker<DataTableStore>();

            // Loaded once per call, before the first people page, so company lookups in ReadPerson
            // can see every company.
            Companies = GetCompanies();

            while (true)
            {
                // Each request fetches one page of people starting at offset, filtered by Tag when
                // it is set.
                string xml = GetContacts(ApiKey, Url, Tag, offset);

                walker.WalkXml(dt, new XmlString(xml), ReadPeople);

                // Stops when the last page held fewer than 500 people; the count also includes any
                // rows already in dt before the call. Example: the page at offset 0 adds 500 rows,
                // 500 is not below 500, so offset becomes 500; the next page adds 120, 620 is
                // below 1000, so the loop ends. A page of exactly 500 leads to one more request.
                if (dt.Rows.Count < offset + 500)
                {
                    break;
                }

                offset += 500;
            }
  
            return dt;
        }

        /// <summary>
        /// Same paging rule as GetDataTable, using the dictionary count, since ReadCompanies adds
        /// one entry per company element.
        /// </summary>
        private Dictionary<int, CompanyModel> GetCompanies()
        {
            int offset = 0;
            var companies = new Dictionary<int, CompanyModel>();
            XmlTreeWalker<Dictionary<int, CompanyModel>> walker = new XmlTreeWalker<Dictionary<int, CompanyModel>>();

            while (true)
            {
                string xml = GetCompanies(ApiKey, Url, offset);

                walker.WalkXml(companies, new XmlString(xml), ReadCompanies);

                if (companies.Count < offset + 500)
                {
                    break;
                }

                offset += 500;
            }

            return companies;
        }

        /// <summary>
        /// Called by the walker for each element of a companies page. A company element is cut out
        /// with ReadOuterXml, which moves the reader past it, and is walked on its own by
        /// ReadCompany; returning 1 then keeps the walker from reading again and skipping the
        /// following node.
        /// </summary>
        private int ReadCompanies(Dictionary<int, CompanyModel> companies, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            if (Name.Equals("company"))
            {
                CompanyModel company = new CompanyModel();

                var xmlReader = new XmlTreeWalker<CompanyModel>();

                xmlReader.WalkXml(company, new XmlString(r.ReadOuterXml()), ReadCompany);

                // Dictionary.Add throws on a repeated id, including two companies that both lack
                // an id element and keep 0.
                companies.Add(company.ID, company);

                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Only the id directly under the company is its id. The address branch consumes its
        /// element with ReadOuterXml and raises ret, so the walker does not skip the next node.
        /// </summary>
        private int ReadCompany(CompanyModel company, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            // In the cut-out company XML the company sits at depth 0, so its own id has path
            // "company", while an id inside an address has path "company\addresses\address" and
            // fails this test.
            if (Path.EndsWith("company") && Name.Equals("id"))
            {
                company.ID = r.ReadElementContentAsInt();
                ret ++;
            }

            if (Name.Equals("name"))
            {
                company.CompanyName = r.ReadElementContentAsString();
                ret ++;
            }

            if (Path.EndsWith("addresses") && Name.Equals("address"))
            {
                AddressModel address = new AddressModel();

                var xmlReader = new XmlTreeWalker<AddressModel>();

                xmlReader.WalkXml(address, new XmlString(r.ReadOuterXml()), ReadAddress);


                // Requires a location child: without one, Location stays null and ToLowerInvariant
                // throws. Only a work address is kept; other locations are parsed and dropped, and
                // a later work address overwrites an earlier one.
                string location = address.Location.ToLowerInvariant();

                switch (location)
                {
                    case "work":
                        company.Street = address.Street;
                        company.City = address.City;
                        company.State = address.State;
                        company.Zip = address.Zip;
                        company.Country = address.Country;
                        break;
                }
                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Called for every element of a people page; only person elements produce a row.
        /// </summary>
        private int ReadPeople(DataTableStore dt, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            XmlTreeWalker<PersonModel> xmlReader = new XmlTreeWalker<PersonModel>();

            Type personModel = typeof(PersonModel);

            // Build Mapping Dictionary

            Dictionary<string, DataSchemaItem> maps = new Dictionary<string, DataSchemaItem>();

            // Keys are the column names on this provider's Side, and each key must be a public
            // PersonModel property name because it is read by reflection below. Two items with the
            // same name on that side make Add throw. The dictionary is rebuilt on every callback,
            // including for elements that are not persons.
            foreach (DataSchemaItem map in SchemaMap.Map)
            {
                if (this.Side == DataSchemaSide.ColumnA)
                {
                    maps.Add(map.ColumnNameA, map);
                }
                else
                {
                    maps.Add(map.ColumnNameB, map);
                }
            }
            

            if (Name.Equals("person"))
            {
                PersonModel p = new PersonModel();

                // ReadOuterXml moves the reader past the whole person, so the 1 returned below
                // stops the walker from reading once more and skipping a node.
                xmlReader.WalkXml(p, new XmlString(r.ReadOuterXml()), ReadPerson);

                DataTableStoreRow row = dt.NewRow();

                foreach (string key in maps.Keys)
                {
                    // For each key, InvokeMember reads the PersonModel property of that name and
                    // throws if no such public property exists; ConvertTo turns the value into the
                    // item's DataType, and it is stored under the item's ColumnName.
                    row[maps[key].ColumnName] = DataSchemaTypeConverter.ConvertTo(personModel.InvokeMember(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, p, null), maps[key].DataType);
                }

                dt.Rows.Add(row);

                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Fills one PersonModel from one person element. The phone, email, web and address
        /// branches consume their element with ReadOuterXml and raise ret, as ReadCompanies does.
        /// </summary>
        private int ReadPerson(PersonModel person, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            // In the cut-out person XML the person is at depth 0, so only its own id has path
            // "person"; ids deeper in the person do not match.
            if (Path.EndsWith("person") && Name.Equals("id"))
            {
                person.ID = r.ReadElementContentAsInt();
                ret ++;
            }

            // TryParse means an empty or non-numeric company-id, or an id missing from Companies,
            // leaves the company fields unset; ret is still raised because ReadElementString has
            // already moved the reader on. This branch and a work address element both write the
            // work address fields, so whichever comes later in the person element wins.
            if (Name.Equals("company-id"))
            {
                int companyId;
                string xml = r.ReadElementString();

                if (Int32.TryParse(xml, out companyId))
                {
                    if (Companies.ContainsKey(companyId))
                    {
                        var _company = Companies[companyId];
                        person.CompanyName = _company.CompanyName;
                        person.AddressWorkStreet = _company.Street;
                        person.AddressWorkCity = _company.City;
                        person.AddressWorkState = _company.State;
                        person.AddressWorkZip = _company.Zip;
                        person.AddressWorkCountry = _company.Country;
                    }
                }

                ret ++;
            }

            if (Name.Equals("title"))
            {
                person.Title = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("first-name"))
            {
                person.FirstName = r.ReadElementContentAsString(); 
                ret ++;
            }

            if (Name.Equals("last-name"))
            {
                person.LastName = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("background"))
            {
                person.Description = r.ReadElementContentAsString(); 
                ret ++;
            }

            // ReadElementContentAsDateTime throws if the text is not a valid xs:dateTime value.
            if (Name.Equals("created-at"))
            {
                person.Created = r.ReadElementContentAsDateTime();
                ret++;
            }

            if (Name.Equals("updated-at"))
            {
                person.Updated = r.ReadElementContentAsDateTime();
                ret++;
            }

            // The location text picks the target field; locations not listed are dropped, and a
            // repeated location keeps the last number. A phone-number without a location child
            // leaves Name null, and ToLowerInvariant throws.
            if (Path.EndsWith("phone-numbers") && Name.Equals("phone-number"))
            {
                var phoneNo = new NameValuePair<string, string>();

                var xmlReader = new XmlTreeWalker<NameValuePair<string, string>>();

                xmlReader.WalkXml(phoneNo, new XmlString(r.ReadOuterXml()), ReadPhone);

                switch (phoneNo.Name.ToLowerInvariant())
                {
                    case "work":
                        person.PhoneWork = phoneNo.Value;
                        break;
                    case "home":
                        person.PhoneHome = phoneNo.Value;
                        break;
                    case "mobile":
                        person.PhoneMobile = phoneNo.Value;
                        break;
                    case "fax":
                        person.PhoneFax = phoneNo.Value;
                        break;
                }
                ret++;
            }

            // Same pattern as phone numbers, with work, home and other locations. The email text
            // comes from the entry's address child through ReadEmail.
            if (Path.EndsWith("email-addresses") && Name.Equals("email-address"))
            {
                var email = new NameValuePair<string, string>();
                var xmlReader = new XmlTreeWalker<NameValuePair<string, string>>();
                xmlReader.WalkXml(email, new XmlString(r.ReadOuterXml()), ReadEmail);

                switch (email.Name.ToLowerInvariant())
                {
                    case "work":
                        person.EmailWork = email.Value;
                        break;
                    case "home":
                        person.EmailHome = email.Value;
                        break;
                    case "other":
                        person.EmailOther = email.Value;
                        break;
                }
                ret++;
            }

            // Same pattern again, reading the url child through ReadWebAddress, with work,
            // personal and other locations.
            if (Path.EndsWith("web-addresses") && Name.Equals("web-address"))
            {
                var web = new NameValuePair<string, string>();
                var xmlReader = new XmlTreeWalker<NameValuePair<string, string>>();
                xmlReader.WalkXml(web, new XmlString(r.ReadOuterXml()), ReadWebAddress);

                switch (web.Name.ToLowerInvariant())
                {
                    case "work":
                        person.WebAddressWork = web.Value;
                        break;
                    case "personal":
                        person.WebAddressPersonal = web.Value;
                        break;
                    case "other":
                        person.WebAddressOther = web.Value;
                        break;
                }
                ret++;
            }

            // Email and web entries never reach this test, because their whole elements were
            // consumed above. The location picks one of three address groups, and all five fields
            // of that group are assigned from the parsed address, so missing children set nulls.
            if (Path.EndsWith("addresses") && Name.Equals("address"))
            {
                var address = new AddressModel();
                var xmlReader = new XmlTreeWalker<AddressModel>();
                xmlReader.WalkXml(address, new XmlString(r.ReadOuterXml()), ReadAddress);

                switch (address.Location.ToLowerInvariant())
                {
                    case "work":
                        person.AddressWorkStreet = address.Street;
                        person.AddressWorkCity = address.City;
                        person.AddressWorkState = address.State;
                        person.AddressWorkZip = address.Zip;
                        person.AddressWorkCountry = address.Country;
                        break;
                    case "home":
                        person.AddressHomeStreet = address.Street;
                        person.AddressHomeCity = address.City;
                        person.AddressHomeState = address.State;
                        person.AddressHomeZip = address.Zip;
                        person.AddressHomeCountry = address.Country;
                        break;
                    case "other":
                        person.AddressOtherStreet = address.Street;
                        person.AddressOtherCity = address.City;
                        person.AddressOtherState = address.State;
                        person.AddressOtherZip = address.Zip;
                        person.AddressOtherCountry = address.Country; 
                        break;
                }
                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Reads location into Name and number into Value. Any other child gets 0, so the walker
        /// simply reads past it.
        /// </summary>
        private int ReadPhone(NameValuePair<string, string> phoneNo, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            if (Name.Equals("location"))
            {
                phoneNo.Name = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("number"))
            {
                phoneNo.Value = r.ReadElementContentAsString();
                ret ++;
            }

            return ret;
        }

        /// <summary>
        /// Here the address child holds the email text, so it goes to Value, and location goes to
        /// Name.
        /// </summary>
        private int ReadEmail(NameValuePair<string, string> email, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            if (Name.Equals("location"))
            {
                email.Name = r.ReadElementContentAsString();
                ret++;
            }

            if (Name.Equals("address"))
            {
                email.Value = r.ReadElementContentAsString();
                ret++;
            }

            return ret;
        }

        private int ReadWebAddress(NameValuePair<string, string> web, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            if (Name.Equals("location"))
            {
                web.Name = r.ReadElementContentAsString();
                ret++;
            }

            if (Name.Equals("url"))
            {
                web.Value = r.ReadElementContentAsString();
                ret++;
            }

            return ret;
        }

        /// <summary>
        /// Fills the six address fields by child name; a missing child leaves its field null.
        /// </summary>
        private int ReadAddress(AddressModel address, string Path, string Name, XmlReader r)
        {
            int ret = 0;

            if (Name.Equals("street"))
            {
                address.Street = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("city"))
            {
                address.City = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("state"))
            {
                address.State = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("country"))
            {
                address.Country = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("zip"))
            {
                address.Zip = r.ReadElementContentAsString();
                ret ++;
            }

            if (Name.Equals("location"))
            {
                address.Location = r.ReadElementContentAsString();
                ret ++;
            }

            return ret;
        }

        /// <summary>
        /// Column names equal the PersonModel property names. ID is an integer that must be present
        /// and unique, Created and Updated are DateTime, and every other column is a string; the
        /// table is wrapped in a new DataSchema.
        /// </summary>
        public DataSchema GetDefaultDataSchema()
        {
            // Build Default DataTableStore

            DataTable csTable = new DataTable();
            csTable.Columns.Add("ID", typeof(int));
            csTable.Columns["ID"].AllowDBNull = false;
            csTable.Columns["ID"].Unique = true;
            csTable.Columns.Add("Title", typeof(string));
            csTable.Columns.Add("FirstName", typeof(string));
            csTable.Columns.Add("LastName", typeof(string));
            csTable.Columns.Add("Description", typeof(string));
            csTable.Columns.Add("CompanyName", typeof(string));
            csTable.Columns.Add("AddressWorkStreet", typeof(string));
            csTable.Columns.Add("AddressWorkCity", typeof(string));
            csTable.Columns.Add("AddressWorkState", typeof(string));
            csTable.Columns.Add("AddressWorkZip", typeof(string));
            csTable.Columns.Add("AddressWorkCountry", typeof(string));
            csTable.Columns.Add("AddressHomeStreet", typeof(string));
            csTable.Columns.Add("AddressHomeCity", typeof(string));
            csTable.Columns.Add("AddressHomeState", typeof(string));
            csTable.Columns.Add("AddressHomeZip", typeof(string));
            csTable.Columns.Add("AddressHomeCountry", typeof(string));
            csTable.Columns.Add("AddressOtherStreet", typeof(string));
            csTable.Columns.Add("AddressOtherCity", typeof(string));
            csTable.Columns.Add("AddressOtherState", typeof(string));
            csTable.Columns.Add("AddressOtherZip", typeof(string));
            csTable.Columns.Add("AddressOtherCountry", typeof(string));
            csTable.Columns.Add("PhoneHome", typeof(string));
            csTable.Columns.Add("PhoneWork", typeof(string));
            csTable.Columns.Add("PhoneMobile", typeof(string));
            csTable.Columns.Add("PhoneFax", typeof(string));
            csTable.Columns.Add("EmailHome", typeof(string));
            csTable.Columns.Add("EmailWork", typeof(string));
            csTable.Columns.Add("EmailOther", typeof(string));
            csTable.Columns.Add("WebAddressWork", typeof(string));
            csTable.Columns.Add("WebAddressPersonal", typeof(string));
            csTable.Columns.Add("WebAddressOther", typeof(string));
            csTable.Columns.Add("Created", typeof(DateTime));
            csTable.Columns.Add("Updated", typeof(DateTime));

            return new DataSchema(csTable);
        }

        /// <summary>
        /// Builds base + "people.xml", adds n for a nonzero offset and a URL-encoded tag_id when
        /// tag is set. Examples: offset 0, no tag gives "base/people.xml"; offset 500, tag "7"
        /// gives "base/people.xml?n=500&amp;tag_id=7"; offset 0, tag "7" gives
        /// "base/people.xml?tag_id=7".
        /// </summary>
        private static string GetContacts(string apikey, string highriseUrl, string tag, int offset)
        {
            // A base without a trailing slash gets one, so people.xml is appended as its own path
            // segment.
            if (!highriseUrl.EndsWith("/"))
            {
                highriseUrl += "/";
            }
            
            string url = highriseUrl + "people.xml";

            // first records that "?" has been written and more that "&" is needed before the next
            // parameter; both start false on every call.
            bool first = false;
            bool more = false;

            if (offset > 0)
            {
                if (!first)
                {
                    url += "?";
                    first = true;
                    more = true;
                }

                url += string.Format("n={0}", offset);
            }

            if (!string.IsNullOrEmpty(tag))
            {
                if (!first)
                {
                    url += "?";
                }

                if (more)
                {
                    url += "&";
                }

                url += string.Format("tag_id={0}", HttpUtility.UrlEncode(tag));
            }

            return GetAuthenticatedResult(new Uri(url), apikey);
        }

        /// <summary>
        /// Same URL rules as GetContacts without a tag: base + "companies.xml", plus "?n=" and the
        /// offset when offset is above zero.
        /// </summary>
        private static string GetCompanies(string apikey, string highriseUrl, int offset)
        {
            if (!highriseUrl.EndsWith("/"))
            {
                highriseUrl += "/";
            }

            if (offset > 0)
            {
                return GetAuthenticatedResult(new Uri(highriseUrl + String.Format("companies.xml?n={0}", offset)), apikey);
            }

            return GetAuthenticatedResult(new Uri(highriseUrl + "companies.xml"), apikey);
        }

        /// <summary>
        /// Sends a GET with the API key as user name and a fixed password, and returns the whole
        /// body decoded as UTF-8 whatever the response headers say. GetResponse throws WebException
        /// on failed requests and error statuses, which propagates out of GetDataTable.
        /// </summary>
        private static string GetAuthenticatedResult(Uri url, string apikey)
        {
            // Create a Web request
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.Credentials = new NetworkCredential(apikey, "nopassword");

            // Get the response object
            using (HttpWebResponse webResp = (HttpWebResponse)webRequest.GetResponse())
            {
                // Highrise sends its XML in UTF-8
                var enc = System.Text.Encoding.UTF8;

                // Get the stream
                using (var sr = new StreamReader(webResp.GetResponseStream(), enc))
                {
                    // Read the stream into a string.
                    return sr.ReadToEnd();
                }
            }
        }
        
        /// <summary>
        /// Holds the parts of a company that ReadCompany fills: ID, CompanyName and the five fields
        /// of a work address.
        /// </summary>
        class CompanyModel
        {
            public int ID { get; set; }
            public string CompanyName { get; set; }
            public string Street { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
            public string Zip { get; set; }
            public string Location { get; set; }
        }

        /// <summary>
        /// One parsed address element; Location decides which address group of a person or company
        /// the other fields are copied to.
        /// </summary>
        class AddressModel
        {
            public string Street { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
            public string Zip { get; set; }
            public string Location { get; set; }
        }

        /// <summary>
        /// Property names are looked up by string in ReadPeople through the schema map and match
        /// the GetDefaultDataSchema columns, so renaming a property breaks any mapping that uses
        /// the old name.
        /// </summary>
        class PersonModel
        {
            public int ID { get; set; }
            public string Title { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Description { get; set; }

            public string CompanyName { get; set; }
            public string AddressWorkStreet { get; set; }
            public string AddressWorkCity { get; set; }
            public string AddressWorkState { get; set; }
            public string AddressWorkZip { get; set; }
            public string AddressWorkCountry { get; set; }

            public string AddressHomeStreet { get; set; }
            public string AddressHomeCity { get; set; }
            public string AddressHomeState { get; set; }
            public string AddressHomeZip { get; set; }
            public string AddressHomeCountry { get; set; }

            public string AddressOtherStreet { get; set; }
            public string AddressOtherCity { get; set; }
            public string AddressOtherState { get; set; }
            public string AddressOtherZip { get; set; }
            public string AddressOtherCountry { get; set; }

            public string PhoneHome { get; set; }
            public string PhoneWork { get; set; }
            public string PhoneMobile { get; set; }
            public string PhoneFax { get; set; }

            public string EmailHome { get; set; }
            public string EmailWork { get; set; }
            public string EmailOther { get; set; }

            public string WebAddressWork { get; set; }
            public string WebAddressPersonal { get; set; }
            public string WebAddressOther { get; set; }

            /// <summary>
            /// These keep DateTime.MinValue when the person has no created-at or updated-at
            /// element.
            /// </summary>
            public DateTime Created { get; set; }
            public DateTime Updated { get; set; }
        }
    }
}
