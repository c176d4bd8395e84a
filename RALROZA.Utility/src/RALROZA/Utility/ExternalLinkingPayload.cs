using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;
using RALROZA.Utility.Exceptions;

namespace RALROZA.Utility
{
    /// <summary>
    /// Structural class, built from the raw payload received from a prolibrary launch request,
    /// or built by the consumer to build a release launch request
    /// </summary>
    public class ExternalLinkingPayload
    {
        private string[] SupportedActions = { "nav", "search", "login" };
        private const string TITLE_CHECK_PART = "api/TitlePage/";

        /// <summary>
        /// Constructor that works off a default .net c consumer, where a valid
        /// dictionary of parsed data is built off of the raw URL
        /// </summary>
        /// <param name="rawURL"></param>
        /// <returns></returns>
        public static ExternalLinkingPayload ExternalLinkingPayloadWithParse(string rawURL, string prefixURL)
        {
            ExternalLinkingPayload payload = new ExternalLinkingPayload
            {
                RawURL = rawURL,
                FormattedURI = new Uri(rawURL),
                PayloadDict = new Dictionary<ExternalLinkingSection, string>()
            };
            payload.ParseURL(prefixURL);
            return payload;
        }

        /// <summary>
        /// Public accessor for the raw URL data
        /// </summary>
        public string RawURL { get; set; }
        /// <summary>
        /// Public accessor for the built URI
        /// </summary>
        public Uri FormattedURI { get; set; }
        /// <summary>
        /// Public accessor for the dictionary of key value pair data
        /// </summary>
        public Dictionary<ExternalLinkingSection, string> PayloadDict { get; set; }
        /// <summary>
        /// The redirect URL used when the Title GUID is not found on the network
        /// </summary>
        public string TitleNotFoundRedirectURL { get; set; }
        /// <summary>
        /// The error encountered when parsing the raw URL
        /// </summary>
        public ExternalLinkingError ParseError { get; set; }

        /// <summary>
        /// Applies to the release language. A consumer passes a raw
        /// prolibro:// URL to launch a word.
        /// Parameters:
        ///     brand - the brand for filtering, specify the brand or a comma seperated list of brands
        ///     titleRef - the unique identifer for the title, a valid guid
        ///     versionRef - the unique identifer for a audio version, a valid guid
        /// </summary>
        /// <param name="titleRef"></param>
        /// <returns></returns>
        public ExternalLinkingPayload(string brand, string titleRef, string versionRef)
            : this(brand, titleRef)
        {
            Guid hellYeah;

            if (!Guid.TryParse(versionRef, out hellYeah))
            {
                throw new MalformedExternalURLException("Version ref was not a valid GUID");
            }

            AddAttribute(ExternalLinkingSection.VERSION_REF, versionRef);
        }

        /// <summary>
        /// Applies to the release language. A consumer passes a raw
        /// prolibro:// URL to launch a book.
        /// Parameters:
        ///     brand - the brand for filtering, specify the brand or a comma seperated list of brands
        ///     titleRef - the unique identifer for the title, a valid guid
        /// </summary>
        /// <param name="titleRef"></param>
        /// <returns></returns>
        public ExternalLinkingPayload(string brand, string titleRef)
            : this()
        {
            Guid hellYeah;

            if (!Guid.TryParse(titleRef, out hellYeah))
            {
                throw new MalformedExternalURLException("Title ref was not a valid GUID");
            }

            AddAttribute(ExternalLinkingSection.TITLE_REF, titleRef);
            AddAttribute(ExternalLinkingSection.BRAND, brand);
        }

        /// <summary>
        /// Construct an empty external linking payload
        /// </summary>
        public ExternalLinkingPayload()
        {
            PayloadDict = new Dictionary<ExternalLinkingSection, string>();
        }

        /// <summary>
        /// Builds a string from the passed attributes. String needs to be parsed for correct URL
        /// </summary>
        /// <param name="linkingUrlPrefix">Pass null to create a "prolibro-" URI, or pass the OS specific URI</param>
        /// <param name="reParse">Flag to call ParseURL (defaults to true)</param>
        /// <returns>Returns the string of the built URL</returns>
        public string BuildURL(string linkingUrlPrefix, bool reParse = true)
        {
            try
            {
                StringBuilder url = new StringBuilder();

                //prefix for this linking option
                url.Append(linkingUrlPrefix + PayloadDict[ExternalLinkingSection.BRAND] + "/");

                //if title and version exist, put that section in
                if (PayloadDict.ContainsKey(ExternalLinkingSection.TITLE_REF) && !string.IsNullOrEmpty(PayloadDict[ExternalLinkingSection.TITLE_REF]))
                {
                    url.Append(PayloadDict[ExternalLinkingSection.TITLE_REF] + "/");
                }

                //The order in the dictionary isnt guaranteed, do version switch after
                //and only if title is there
                if (PayloadDict.ContainsKey(ExternalLinkingSection.VERSION_REF) && !string.IsNullOrEmpty(PayloadDict[ExternalLinkingSection.VERSION_REF]))
                {
                    url.Append(PayloadDict[ExternalLinkingSection.VERSION_REF] + "/");
                }

                //the first 3 query params are standardized
                if (PayloadDict.ContainsKey(ExternalLinkingSection.ACTION) && !string.IsNullOrEmpty(PayloadDict[ExternalLinkingSection.ACTION]))
                {
                    url.Append(PayloadDict[ExternalLinkingSection.ACTION] + "?");
                }

                //append the rest of the query params based on what exists in
                //the incoming request
                foreach (var key in PayloadDict.Keys)
                {
                    switch (key)
                    {
                        case ExternalLinkingSection.NAV_DOC_ID:
                            url.Append(Parameters.DocId);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.NAV_SELECTOR:
                            url.Append(Parameters.Selector);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.SEARCH_QUERY:
                            url.Append(Parameters.SearchQuery);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.TERM_END_INDEX:
                            url.Append(Parameters.EndIndex);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.TERM_START_INDEX:
                            url.Append(Parameters.StartIndex);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.NAV_END_DOC_ID:
                            url.Append(Parameters.EndDocId);
                            url.Append("=");
                            break;
                        case ExternalLinkingSection.NAV_ID:
                            url.Append(Parameters.Id);
                            url.Append("=");
                            break;
                        default:
                            throw new MalformedExternalURLException("A set parameter in the URL payload collection does not exist.");

                        //actions/title/version are already accounted for, skip
                        case ExternalLinkingSection.TITLE_REF:
                        case ExternalLinkingSection.VERSION_REF:
                        case ExternalLinkingSection.ACTION:
                        case ExternalLinkingSection.BRAND:
                        case ExternalLinkingSection.PASSWORD:
                            continue;
                    }

                    url.Append(Uri.EscapeDataString(PayloadDict[key]));
                    url.Append("&");
                }

                var rawUrlString = url.ToString().TrimEnd('&');

                if (reParse)
                {
                    RawURL = string.IsNullOrEmpty(linkingUrlPrefix)
                        ? "prolibro-" + PayloadDict[ExternalLinkingSection.BRAND] + "://" + rawUrlString
                        : rawUrlString.Replace(linkingUrlPrefix, "prolibro-" + PayloadDict[ExternalLinkingSection.BRAND] + "://");
                    PayloadDict = new Dictionary<ExternalLinkingSection, string>();
                    FormattedURI = new Uri(RawURL);
                    ParseURL(linkingUrlPrefix);
                }

                return rawUrlString;
            }
            catch (MalformedExternalURLException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MalformedExternalURLException("URL could not be built. Properties may be invalid", ex);
            }
        }

        /// <summary>
        /// Adds a list of attributes
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddAttribute(IEnumerable<KeyValuePair<ExternalLinkingSection, string>> attributes)
        {
            foreach (var attrib in attributes)
            {
                if (!AddAttribute(attrib.Key, attrib.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a value to its appropriate category
        /// </summary>
        /// <param name="payload">Category to add the value to</param>
        /// <param name="value"></param>
        public bool AddAttribute(ExternalLinkingSection payload, string value)
        {
            try
            {
                Guid hellHaw;

                if (new[] { ExternalLinkingSection.VERSION_REF, ExternalLinkingSection.TITLE_REF }.Contains(payload))
                {
                    if (!Guid.TryParse(value, out hellHaw))
                    {
                        return false;
                    }
                }

                if (PayloadDict.ContainsKey(payload))
                {
                    PayloadDict[payload] = value;
                }
                else
                {
                    PayloadDict.Add(payload, value);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void ParseURL(string linkingUrlPrefix)
        {
            try
            {
                string[] parts = FormattedURI.LocalPath.Split('/');
                PayloadDict.Add(ExternalLinkingSection.BRAND, FormattedURI.Authority); //get the brand

                Guid test;
                if (string.IsNullOrEmpty(parts[1]) || (parts.Length > 1 && parts[1] == "login")) //first path segment is title ref
                {
                    PayloadDict.Add(ExternalLinkingSection.TITLE_REF, null);
                }
                else
                {
                    if (!Guid.TryParse(parts[1], out test))
                    {
                        ParseError = ExternalLinkingError.INVALID_TITLE;
                        throw new MalformedExternalURLException("Title was invalid");
                    }
                    else
                    {
                        PayloadDict.Add(ExternalLinkingSection.TITLE_REF, parts[1]);  //add the titleref
                    }
                }

                TitleNotFoundRedirectURL = linkingUrlPrefix + TITLE_CHECK_PART + PayloadDict[ExternalLinkingSection.BRAND] + "/" + PayloadDict[ExternalLinkingSection.TITLE_REF];


                //versions are not always set, so check if it exists or not
                if (parts.Length == 4) //a version section and action section exists
                {
                    if (!Guid.TryParse(parts[2], out test))
                    {
                        ParseError = ExternalLinkingError.INVALID_VERSION;
                        throw new MalformedExternalURLException("Version was invalid");
                    }
                    else
                    {
                        PayloadDict.Add(ExternalLinkingSection.VERSION_REF, parts[2]); //add the versionref
                    }

                    if (parts[3] == "") //search, nav, or login, as an empty action destination
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, null);
                    }
                    else if (!SupportedActions.Contains(parts[3].ToLower()))
                    {
                        ParseError = ExternalLinkingError.INVALID_ACTION;
                    }
                    else
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, parts[3]);
                    }
                }
                else if (parts.Length == 3) //no version section but an actions section exists
                {
                    PayloadDict.Add(ExternalLinkingSection.VERSION_REF, null); //1 index is blank because no version

                    if (parts[2] == "") //search or nav action destination as an empty action destination
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, null);
                    }
                    else if (!SupportedActions.Contains(parts[2].ToLower()))
                    {
                        ParseError = ExternalLinkingError.INVALID_ACTION;
                    }
                    else
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, parts[2]);
                    }
                }
                else
                {
                    PayloadDict.Add(ExternalLinkingSection.VERSION_REF, null); //1 index is blank because no version
                    if (parts.Length > 1 && SupportedActions.Contains(parts[1]))
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, parts[1]);
                    }
                    else
                    {
                        PayloadDict.Add(ExternalLinkingSection.ACTION, null);
                    }
                }

                //section handling only applies to navigation
                NameValueCollection parameters = HttpUtility.ParseQueryString(FormattedURI.Query);

                if (ParseError != ExternalLinkingError.INVALID_ACTION)
                {
                    foreach (var param in parameters.AllKeys)
                    {
                        switch (param.ToLower())
                        {
                            case "sel":
                                if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation)
                                {
                                    ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                }
                                PayloadDict.Add(ExternalLinkingSection.NAV_SELECTOR, parameters.Get(param));
                                break;
                            case "q":
                                if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Search)
                                {
                                    ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                }
                                PayloadDict.Add(ExternalLinkingSection.SEARCH_QUERY, parameters.Get(param));
                                break;
                            case "end":

                                {
                                    int notImportant;
                                    if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation ||
                                        !int.TryParse(parameters.Get(param), out notImportant) ||
                                        int.Parse((parameters.Get(param))) < 0)
                                    {
                                        ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                    }
                                    PayloadDict.Add(ExternalLinkingSection.TERM_END_INDEX, parameters.Get(param));
                                }
                                break;
                            case "docid":
                                {
                                    int notImportant;
                                    if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation ||
                                        !int.TryParse(parameters.Get(param), out notImportant) ||
                                        int.Parse((parameters.Get(param))) < 0)
                                    {
                                        ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                    }
                                    PayloadDict.Add(ExternalLinkingSection.NAV_DOC_ID, parameters.Get(param));
                                }
                                break;
                            case "start":
                                {
                                    int notImportant;
                                    if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation ||
                                        !int.TryParse(parameters.Get(param), out notImportant) ||
                                        int.Parse((parameters.Get(param))) < 0)
                                    {
                                        ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                    }
                                    PayloadDict.Add(ExternalLinkingSection.TERM_START_INDEX, parameters.Get(param));
                                }
                                break;
                            case "endid":
                                {
                                    int notImportant;
                                    if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation ||
                                        !int.TryParse(parameters.Get(param), out notImportant) ||
                                        int.Parse((parameters.Get(param))) < 0)
                                    {
                                        ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                    }
                                    PayloadDict.Add(ExternalLinkingSection.NAV_END_DOC_ID, parameters.Get(param));
                                }
                                break;
                            case "token":
                                PayloadDict.Add(ExternalLinkingSection.PASSWORD, parameters.Get(param));
                                break;
                            case "id":
                                if (PayloadDict[ExternalLinkingSection.ACTION] != ExternalLinkingPayload.Actions.Navigation)
                                {
                                    ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                }
                                PayloadDict.Add(ExternalLinkingSection.NAV_ID, parameters.Get(param));
                                break;

                            default:
                                ParseError = ExternalLinkingError.INVALID_ACTION_PARAMETERS;
                                break;
                        }
                    }
                }

                //Authors like to put just the docid + start for passage nav, so patch by adding the other key
                if (!PayloadDict.ContainsKey(ExternalLinkingSection.NAV_END_DOC_ID) &&
                    PayloadDict.ContainsKey(ExternalLinkingSection.NAV_DOC_ID) &&
                    PayloadDict.ContainsKey(ExternalLinkingSection.TERM_START_INDEX))
                {
                    PayloadDict.Add(ExternalLinkingSection.NAV_END_DOC_ID, parameters.Get(Parameters.DocId));
                }
            }
            catch (MalformedExternalURLException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MalformedExternalURLException(ex);
            }
        }

        /// <summary>
        /// Queries prolibrary for a title ref. Returns empty if title is not found
        /// </summary>
        /// <param name="titleRef"></param>
        /// <returns></returns>
        public static string QueryTitleMarketing(string brand, Guid titleRef, string prefixURL)
        {
            try
            {
                JObject requestObject;
                using (WebClient wc = new WebClient())
                {
                    requestObject = Newtonsoft.Json.Linq.JObject.Parse(wc.DownloadString(prefixURL + TITLE_CHECK_PART + brand + "/" + titleRef.ToString()));
                }

                //title was found, so need to redirect, return the rediret URL
                if (requestObject.ContainsKey("url"))
                {
                    return requestObject["url"].ToString();
                }
                //otherwise this is a redirect request, so return empty since the title is available
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {

                return string.Empty;
            }
        }

        public sealed class Actions
        {
            public const string Navigation = "nav";
            public const string Search = "search";
            public const string Login = "login";
        }

        public sealed class Parameters
        {
            public const string Id = "id";
            public const string DocId = "docid";
            public const string SearchQuery = "q";
            public const string EndIndex = "end";
            public const string StartIndex = "start";
            public const string EndDocId = "endid";
            public const string Selector = "sel";
            public const string Password = "token";
        }

        public static ExternalLinkingPayload CreateRangeNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, string startId, int startTermIndex, string endId, int endTermIndex)
        {
            return CreateRangeNavigation(prefix, titleRef, versionRefOrEmpty, startId, startTermIndex, endId, endTermIndex, ExternalLinkingSection.NAV_ID);
        }

        public static ExternalLinkingPayload CreateRangeNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, int startHeadId, int startTermIndex, int endHeadId, int endTermIndex)
        {
            return CreateRangeNavigation(prefix, titleRef, versionRefOrEmpty, startHeadId.ToString(), startTermIndex, endHeadId.ToString(), endTermIndex, ExternalLinkingSection.NAV_DOC_ID);
        }

        private static ExternalLinkingPayload CreateRangeNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, string startIdOrDoc, int startTermIndex, string endIdOrDoc, int endTermIndex, ExternalLinkingSection idType)
        {
            switch (idType)
            {
                case ExternalLinkingSection.NAV_ID:
                case ExternalLinkingSection.NAV_DOC_ID:
                    break;
                default:
                    throw new ArgumentException("idType must be NAV_ID or NAV_DOC_ID");
            }

            ExternalLinkingPayload navPayload;

            if (versionRefOrEmpty == Guid.Empty)
            {
                navPayload = new ExternalLinkingPayload(prefix, titleRef.ToString());
            }
            else
            {
                navPayload = new ExternalLinkingPayload(prefix, titleRef.ToString(), versionRefOrEmpty.ToString());
            }

            navPayload.AddAttribute(ExternalLinkingSection.ACTION, Actions.Navigation);
            navPayload.AddAttribute(idType, startIdOrDoc);
            navPayload.AddAttribute(ExternalLinkingSection.TERM_START_INDEX, startTermIndex.ToString());
            navPayload.AddAttribute(ExternalLinkingSection.TERM_END_INDEX, endTermIndex.ToString());

            if (startIdOrDoc != endIdOrDoc)
            {
                navPayload.AddAttribute(ExternalLinkingSection.NAV_END_DOC_ID, endIdOrDoc);
            }

            return navPayload;
        }

        public static ExternalLinkingPayload CreateIdNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, string id)
        {
            return CreateIdNavigation(prefix, titleRef, versionRefOrEmpty, id, ExternalLinkingSection.NAV_ID);
        }

        public static ExternalLinkingPayload CreateIdNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, int id)
        {
            return CreateIdNavigation(prefix, titleRef, versionRefOrEmpty, id.ToString(), ExternalLinkingSection.NAV_DOC_ID);
        }

        private static ExternalLinkingPayload CreateIdNavigation(string prefix, Guid titleRef, Guid versionRefOrEmpty, string id, ExternalLinkingSection idType)
        {
            switch (idType)
            {
                case ExternalLinkingSection.NAV_ID:
                case ExternalLinkingSection.NAV_DOC_ID:
                    break;
                default:
                    throw new ArgumentException("idType must be NAV_ID or NAV_DOC_ID");
            }

            ExternalLinkingPayload payload;

            if (versionRefOrEmpty == Guid.Empty)
            {
                payload = new ExternalLinkingPayload(prefix, titleRef.ToString());
            }
            else
            {
                payload = new ExternalLinkingPayload(prefix, titleRef.ToString(), versionRefOrEmpty.ToString());
            }

            payload.AddAttribute(ExternalLinkingSection.ACTION, Actions.Navigation);
            payload.AddAttribute(idType, id);

            return payload;
        }

    }
}
