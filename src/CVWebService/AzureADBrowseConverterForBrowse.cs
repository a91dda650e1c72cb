/*
 * Turns a browse request over Azure AD backup data into search-engine parameters, and turns result
 * items back into Azure AD metadata. SetSearchParameters adds collapse settings on top of the base
 * parameters. The AD_MEMBERSHIP flag handler records a parsed membership type in two fields.
 * GetSearchFieldValues reads those fields, or the AD_OBJECT_TYPE filter when no membership was
 * recorded, to pick which object types' fields to request, with a short or a detailed list per
 * type chosen by fetchFileProperties. GetIdxMetaData wraps each hit's Azure AD item and fills in
 * its deleted time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using IdxMetadataMsg;
using databrowseMsg;

namespace CVWebService
{
    /// <summary>
    /// The compare, find and versions converters derive from this class and change only the
    /// collapse, sort or field settings.
    /// </summary>
    public class AzureADBrowseConverterForBrowse : BrowseConverterForBrowse
    {
        /// <summary>
        /// Meaningful only while membershipSpecified is true, because Enum.TryParse writes the
        /// default value here when parsing fails.
        /// </summary>
        protected ADMembershipType membershipType;
        /// <summary>
        /// False until AddSearchParamForAddlnFlags has parsed a valid membership flag.
        /// GetCurrentRequestType reads it to choose between the membership mapping and the
        /// object-type filter, so field selection depends on that handler having run first.
        /// </summary>
        protected bool membershipSpecified;

        public AzureADBrowseConverterForBrowse(BrowseRequest req) : base(req)
        {
        }

        public override void SetSearchParameters(CVSearchReq req)
        {
            // Base parameters go first. AddCollapseParams is virtual, so a subclass can drop the
            // collapse step and keep the rest, as the versions converter does.
            base.SetSearchParameters(req);
            AddCollapseParams(req);
        }

        /// <summary>
        /// Adds AD_ID as the collapse field and a collapse sort made of BACKUPTIME, a space and the
        /// descending sort value. Hits that share an AD_ID are grouped, with the newest backup time
        /// ordered first.
        /// </summary>
        protected virtual void AddCollapseParams(CVSearchReq req)
        {
            BrowseConverterUtils.AddSearchParameter(req, GSearchConstants.SearchEngineConstNames.COLLAPSE_FIELD, GSearchConstants.SrchConstNames.AD_ID);
            BrowseConverterUtils.AddSearchParameter(req, GSearchConstants.SearchEngineConstNames.COLLAPSE_SORT, GSearchConstants.SrchConstNames.BACKUPTIME + " " + GSearchConstants.SearchEngineConstNames.SORT_VALUE_DESC);
        }

        protected override void AddSearchParamForAddlnFlags(CVSearchReq req)
        {
            // FindIndex gives the position of the first matching flag, or -1. A null anywhere in
            // the options chain also yields -1, so when several AD_MEMBERSHIP flags are sent, only
            // the first one counts.
            int index = browseReq.advOptions?.advConfig?.browseAdvancedConfigReq?.additionalFlags?.FindIndex(flag => flag.flagType == AdditionalFlagType.AD_MEMBERSHIP) ?? -1;

            if (index != -1)
            {
                // The index came from this same list, so it is in range here.
                AdditionalFlag additionalFlag = browseReq.advOptions?.advConfig?.browseAdvancedConfigReq?.additionalFlags[index];
                // Empty values are rejected before parsing. The TryParse overload without an
                // ignoreCase argument matches names case-sensitively, so "DIRECT" is accepted and
                // "direct" is not.
                if (!string.IsNullOrEmpty(additionalFlag?.value) && Enum.TryParse<ADMembershipType>(additionalFlag.value, out membershipType))
                {
                    membershipSpecified = true;
                    // The raw request string is forwarded, not the parsed enum.
                    BrowseConverterUtils.AddSearchParameter(req, GSearchConstants.SearchEngineConstNames.GET_AD_MEMBERSHIP_TYPE,
                    additionalFlag.value);
                }
                else
                {
                    // A rejected value is only logged at error level. No membership parameter is
                    // added and membershipSpecified stays false, so field selection falls back to
                    // the object-type filter.
                    LogUtil.getLogger().DebugLvl("AzureADBrowseConverterForBrowse:AddSearchParamForAddlnFlags", (int)DebugLevel.LOG_ERROR, $"Invalid AD_MEMBERSHIP enum: [{additionalFlag?.value}]");
                }
            }
        }

        /// <summary>
        /// Maps a membership type to the object types whose fields the results need. For example,
        /// ALL yields APPLICATION and SERVICE_PRINCIPAL, and REV_DIRECT yields USER and GROUP. A
        /// value with no case here returns an empty list, which leaves only the base and common AD
        /// fields requested.
        /// </summary>
        protected List<AzureADObjectType> GetObjectTypesBasedOnMembership(ADMembershipType membershipType)
        {
            List<AzureADObjectType> objectsTypes = new List<AzureADObjectType>();
            switch (membershipType)
            {
                case ADMembershipType.DIRECT:
                    objectsTypes.Add(AzureADObjectType.GROUP);
                    break;
                case ADMembershipType.ROLE:
                    objectsTypes.Add(AzureADObjectType.DIRECTORY_ROLES);
                    break;
                case ADMembershipType.DIRECT_TRANSITIVE:
                case ADMembershipType.ALL:
                    objectsTypes.Add(AzureADObjectType.APPLICATION);
                    objectsTypes.Add(AzureADObjectType.SERVICE_PRINCIPAL);
                    break;
                case ADMembershipType.GROUP:
                    objectsTypes.Add(AzureADObjectType.USER);
                    break;
                case ADMembershipType.REV_DIRECT:
                case ADMembershipType.REV_DIRECT_TRANSITIVE:
                case ADMembershipType.ALL_REVERSE:
                    objectsTypes.Add(AzureADObjectType.USER);
                    objectsTypes.Add(AzureADObjectType.GROUP);
                    break;
            }

            return objectsTypes;
        }

        /// <summary>
        /// Returns an empty list rather than null when neither the membership nor the filter
        /// supplies a type.
        /// </summary>
        protected List<AzureADObjectType> GetCurrentRequestType()
        {
            List<AzureADObjectType> objectTypes = new List<AzureADObjectType>();

            if (membershipSpecified)
            {
                objectTypes = GetObjectTypesBasedOnMembership(membershipType);
            }
            else
            {
                // Each filter string is parsed below, and empty or unrecognized names are skipped
                // without logging. For example, the filter values "USER" and "Bogus" yield just
                // USER.
                IEnumerable<string> fetchedAzureADTypes = BrowseConverterUtils.GetFilterValues(browseReq, FilteredBrowseField.AD_OBJECT_TYPE);

                if ((fetchedAzureADTypes != null) && (fetchedAzureADTypes.Count() > 0) && (fetchedAzureADTypes != null))
                {
                    fetchedAzureADTypes?.ToList()?.ForEach(type =>
                    {
                        if (!string.IsNullOrEmpty(type) && Enum.TryParse<AzureADObjectType>(type, out AzureADObjectType objectType))
                        {
                            objectTypes.Add(objectType);
                        }
                    });
                }
            }

            return objectTypes;
        }

        /// <summary>
        /// Builds the list in three layers: the base converter's fields (an empty list if it
        /// returns null), seven fields common to every Azure AD object, then per-type fields. For
        /// example, a request filtered to USER without fetchFileProperties gets the base fields,
        /// the seven common ones, and AD_MAIL, AD_SOURCE_TYPE, ACCOUNT_ENABLED and AD_USER_TYPE.
        /// </summary>
        protected override List<string> GetSearchFieldValues()
        {
            var fields = base.GetSearchFieldValues() ?? new List<string>();

            fields.AddRange(new List<string>()
            {
                GSearchConstants.SrchConstNames.AD_DISPLAYNAME, GSearchConstants.SrchConstNames.AD_ID, GSearchConstants.SrchConstNames.AD_OBJECT_TYPE,
                GSearchConstants.SrchConstNames.BACKUPTIME, GSearchConstants.SrchConstNames.AD_FLAGS, GSearchConstants.SrchConstNames.CISTATE,
                GSearchConstants.SrchConstNames.DATE_DELETED
            });

            var azureADObjectTypes = GetCurrentRequestType();
            // A missing options object or fetchFileProperties value counts as false, which selects
            // each helper's short list.
            var showFileDetails = browseReq.options?.fetchFileProperties ?? false;

            // Each type is tested on its own, in this fixed order, so the output order follows
            // these checks and not the request. Lists are appended without removing repeats, so
            // USER plus GROUP adds AD_MAIL and AD_SOURCE_TYPE twice.
            if (azureADObjectTypes?.Contains(AzureADObjectType.TENANT_DETAILS) ?? false)
            {
                fields.AddRange(GetTenantFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.USER) ?? false)
            {
                fields.AddRange(GetUserFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.GROUP) ?? false)
            {
                fields.AddRange(GetGroupFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.DOMAIN) ?? false)
            {
                fields.AddRange(GetDomainFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.APPLICATION) ?? false)
            {
                fields.AddRange(GetApplicationFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.SERVICE_PRINCIPAL) ?? false)
            {
                fields.AddRange(GetServicePrincialFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.DIRECTORY_ROLES) ?? false)
            {
                fields.AddRange(GetDirectoryRolesFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.DIR_ROLE_TEMPLATE) ?? false)
            {
                fields.AddRange(GetDirRoleTemplateFields(showFileDetails));
            }

            if (azureADObjectTypes?.Contains(AzureADObjectType.SUBSCRIBED_SKU) ?? false)
            {
                fields.AddRange(GetSubscribedSKUFields(showFileDetails));
            }

            return fields;
        }

        /// <summary>
        /// Each per-type helper builds a new list on every call. For users, the short list of 4
        /// names is a subset of the detailed list of 21.
        /// </summary>
        private IEnumerable<string> GetUserFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_MAILNICKNAME, GSearchConstants.SrchConstNames.AD_PROXY_ADDRESSES,
                    GSearchConstants.SrchConstNames.AD_BUSINESS_PHONES, GSearchConstants.SrchConstNames.AD_CITY, GSearchConstants.SrchConstNames.AD_COUNTRY,
                    GSearchConstants.SrchConstNames.AD_DELETED_TIME, GSearchConstants.SrchConstNames.AD_POSTALCODE, GSearchConstants.SrchConstNames.AD_STATE,
                    GSearchConstants.SrchConstNames.AD_STREET_ADDRESS, GSearchConstants.SrchConstNames.AD_SOURCE_TYPE, GSearchConstants.SrchConstNames.ACCOUNT_ENABLED,
                    GSearchConstants.SrchConstNames.AD_COMPANY_NAME, GSearchConstants.SrchConstNames.AD_DEPARTMENT, GSearchConstants.SrchConstNames.AD_GIVENNAME,
                    GSearchConstants.SrchConstNames.AD_JOBTITLE, GSearchConstants.SrchConstNames.AD_MOBILEPHONE, GSearchConstants.SrchConstNames.AD_OFFICELOCATION,
                    GSearchConstants.SrchConstNames.AD_SURNAME, GSearchConstants.SrchConstNames.AD_USER_PRINCIPAL_NAME, GSearchConstants.SrchConstNames.AD_USER_TYPE
                };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_SOURCE_TYPE,
                    GSearchConstants.SrchConstNames.ACCOUNT_ENABLED, GSearchConstants.SrchConstNames.AD_USER_TYPE
                };
        }

        /// <summary>
        /// The short group list of 4 names is a subset of the detailed list of 10.
        /// </summary>
        private IEnumerable<string> GetGroupFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_MAILNICKNAME,
                    GSearchConstants.SrchConstNames.AD_PROXY_ADDRESSES, GSearchConstants.SrchConstNames.AD_DELETED_TIME,
                    GSearchConstants.SrchConstNames.AD_CREATED_TIME, GSearchConstants.SrchConstNames.AD_DESCRIPTION,
                    GSearchConstants.SrchConstNames.AD_GROUP_TYPES, GSearchConstants.SrchConstNames.AD_MAIL_ENABLED,
                    GSearchConstants.SrchConstNames.AD_VISIBILITY, GSearchConstants.SrchConstNames.AD_SOURCE_TYPE
                    };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_DESCRIPTION,
                    GSearchConstants.SrchConstNames.AD_GROUP_TYPES, GSearchConstants.SrchConstNames.AD_SOURCE_TYPE
                };
        }

        private IEnumerable<string> GetDomainFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> {
                    GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_MAILNICKNAME,
                    GSearchConstants.SrchConstNames.AD_DELETED_TIME, GSearchConstants.SrchConstNames.AD_AUTHENTICATION_TYPE,
                    GSearchConstants.SrchConstNames.AD_AVAILABILITY_STATUS, GSearchConstants.SrchConstNames.AD_IS_ADMIN_MANAGED,
                    GSearchConstants.SrchConstNames.AD_IS_INITIAL, GSearchConstants.SrchConstNames.AD_IS_ROOT,
                    GSearchConstants.SrchConstNames.AD_IS_VERIFIED, GSearchConstants.SrchConstNames.AD_SUPPORTED_SERVICES
                 };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_IS_DEFAULT, GSearchConstants.SrchConstNames.AD_IS_VERIFIED, GSearchConstants.SrchConstNames.AD_IS_ROOT };
        }

        /// <summary>
        /// The short tenant list holds only AD_TENANT_OBJECT_TYPE, which the detailed list also
        /// contains.
        /// </summary>
        private IEnumerable<string> GetTenantFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_MAIL, GSearchConstants.SrchConstNames.AD_MAILNICKNAME, GSearchConstants.SrchConstNames.AD_PROXY_ADDRESSES,
                    GSearchConstants.SrchConstNames.AD_BUSINESS_PHONES, GSearchConstants.SrchConstNames.AD_CITY, GSearchConstants.SrchConstNames.AD_COUNTRY,
                    GSearchConstants.SrchConstNames.AD_DELETED_TIME, GSearchConstants.SrchConstNames.AD_POSTALCODE, GSearchConstants.SrchConstNames.AD_STATE, GSearchConstants.SrchConstNames.AD_STREET_ADDRESS,
                    GSearchConstants.SrchConstNames.AD_LAST_DIR_SYNC_TIME, GSearchConstants.SrchConstNames.AD_COUNTRY_LETTER_CODE, GSearchConstants.SrchConstNames.AD_DIR_SYNC_ENABLED,
                    GSearchConstants.SrchConstNames.AD_MKT_NOTIFY_MAILS, GSearchConstants.SrchConstNames.AD_TENANT_OBJECT_TYPE,
                    GSearchConstants.SrchConstNames.AD_PREFER_LANG, GSearchConstants.SrchConstNames.AD_SEC_NOTIFY_MAILS, GSearchConstants.SrchConstNames.AD_SEC_NOTIFY_PHONES,
                    GSearchConstants.SrchConstNames.AD_TECH_NOTIFY_MAILS, GSearchConstants.SrchConstNames.AD_TELEPHONE_NR };
            }

            return new List<string>() { GSearchConstants.SrchConstNames.AD_TENANT_OBJECT_TYPE };
        }

        /// <summary>
        /// The short list is a subset of the detailed one, and the same holds for service
        /// principals, directory roles and subscribed SKUs below.
        /// </summary>
        private IEnumerable<string> GetApplicationFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_AZURE_APP_ID, GSearchConstants.SrchConstNames.AD_HOME_PAGE_URL, GSearchConstants.SrchConstNames.AD_TAGS,
                    GSearchConstants.SrchConstNames.AD_IDENTIFIER_URIS, GSearchConstants.SrchConstNames.AD_REDIRECT_URIS, GSearchConstants.SrchConstNames.AD_LOGOUT_URL,
                    GSearchConstants.SrchConstNames.AD_SUPPORTED_ACCTTYPE, GSearchConstants.SrchConstNames.AD_CREATED_TIME
                    };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_AZURE_APP_ID, GSearchConstants.SrchConstNames.AD_HOME_PAGE_URL, GSearchConstants.SrchConstNames.AD_CREATED_TIME };
        }

        private IEnumerable<string> GetServicePrincialFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_AZURE_APP_ID, GSearchConstants.SrchConstNames.AD_HOME_PAGE_URL, GSearchConstants.SrchConstNames.AD_TAGS,
                    GSearchConstants.SrchConstNames.AD_AZURE_APP_DISPLAY_NAME, GSearchConstants.SrchConstNames.AD_APP_OWNER_ORGID, GSearchConstants.SrchConstNames.AD_REPLY_URLS,
                    GSearchConstants.SrchConstNames.AD_PUBLISHER_NAME, GSearchConstants.SrchConstNames.AD_SERVICE_PRINCIPAL_NAMES
                    };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_AZURE_APP_ID, GSearchConstants.SrchConstNames.AD_AZURE_APP_DISPLAY_NAME, GSearchConstants.SrchConstNames.AD_HOME_PAGE_URL };
        }

        private IEnumerable<string> GetDirectoryRolesFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_ROLE_TEMPLATE_ID, GSearchConstants.SrchConstNames.AD_DESCRIPTION };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_DESCRIPTION };
        }

        /// <summary>
        /// showDetails has no effect here: the same single field comes back either way.
        /// </summary>
        private IEnumerable<string> GetDirRoleTemplateFields(bool showDetails = false)
        {
            return new List<string> { GSearchConstants.SrchConstNames.AD_DESCRIPTION };
        }

        private IEnumerable<string> GetSubscribedSKUFields(bool showDetails = false)
        {
            if (showDetails)
            {
                return new List<string> { GSearchConstants.SrchConstNames.AD_CAPABILITY_STATUS, GSearchConstants.SrchConstNames.AD_CONSUMED_UNITS,
                    GSearchConstants.SrchConstNames.AD_SKU_ID, GSearchConstants.SrchConstNames.AD_SKU_PARTNR, GSearchConstants.SrchConstNames.AD_SKU_APPLIESTO,
                    GSearchConstants.SrchConstNames.AD_SKU_PREPAID_UNITS
                    };
            }

            return new List<string> { GSearchConstants.SrchConstNames.AD_CAPABILITY_STATUS, GSearchConstants.SrchConstNames.AD_CONSUMED_UNITS };
        }

        /// <summary>
        /// If the hit or its nested objects are null, azureADDataV2 is null and the metadata comes
        /// back with nothing set.
        /// </summary>
        protected override IdxMetaData GetIdxMetaData(GResultItem resultItem)
        {
            IdxMetaData idxMetaData = new IdxMetaData()
            {
                azureADDataV2 = resultItem?.appSpecific?.azureADItem
            };

            var azureADData = idxMetaData?.azureADDataV2;

            // deletedTime is written only when commonData exists. A hit without dateDeleted gets
            // 0.
            if (azureADData?.commonData != null)
            {
                azureADData.commonData.deletedTime = resultItem?.dateDeleted ?? 0;
            }

            return idxMetaData;
        }
    }
}
