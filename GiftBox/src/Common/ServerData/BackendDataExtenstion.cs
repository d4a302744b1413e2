/*
 * Converts backend feed and history records into the client's app models. ToProductFeedItem first
 * turns each app entry into an AppItem keyed by its id. It then builds each feed through
 * ToAppFeedItem, which resolves the feed's app ids against that table, so the app pass must come
 * first. Item and feed conversion both build a default-language entry, fill each other language
 * from it wherever a field is empty, and pick a current entry by the running language.
 * AddCDNPrefix prefixes relative asset paths, except for three app types whose paths are kept as
 * given; the history conversion reuses ToAppItem.
 */
using GiftBox.Backend.ProtoBufSerializer;
using GiftBox.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GiftBox.Common.ServerData
{
    public static class BackendDataExtenstion
    {
        /// <summary>
        /// Base that AddCDNPrefix puts in front of relative asset paths. It ends in a slash, so
        /// stored paths are joined directly after it.
        /// </summary>
        const string CDNPrefixPath = "https://cdn.example/pub/APService/Notebook/GIFTBOX/";
        /// <summary>
        /// Builds every AppItem first, then converts each feed against that finished table. A feed
        /// that names an app absent from appdatas simply loses that app.
        /// </summary>
        public static ProductFeedItem ToProductFeedItem(this ProductFeeds productFeed)
        {
            ProductFeedItem result = new ProductFeedItem();
            foreach (var app in productFeed.appdatas)
            {
                // The entry's key becomes the AppID passed into ToAppItem.
                result.AppItemList.Add(app.Key, app.Value.ToAppItem(app.Key));
            }
            foreach (var feeds in productFeed.appfeeds)
            {
                // Passing result.AppItemList is why this loop must follow the one above.
                result.AppFeeds.Add(feeds.ToAppFeedItem(result.AppItemList));
            }
            return result;
        }

        /// <summary>
        /// Resolves the feed's display metadata per language, then fills its app list from
        /// appItemList.
        /// </summary>
        public static AppFeedItem ToAppFeedItem(this AppFeeds appFeed, Dictionary<string, AppItem> appItemList)
        {
            AppFeedItem result = new AppFeedItem();
            result.Name = appFeed.name;
            // If the default language is missing, this stays a freshly constructed object. Other
            // languages then fall back to its unset values for their empty fields.
            AppFeedMetadata defaultMetadata = new AppFeedMetadata();
            if (appFeed.feedmetadata.ContainsKey(LanguageHelper.DefaultLanguage))
            {
                defaultMetadata.Color = appFeed.feedmetadata[LanguageHelper.DefaultLanguage].color;
                defaultMetadata.Description = appFeed.feedmetadata[LanguageHelper.DefaultLanguage].description;
                // Only the image gets the CDN prefix; color, description and title are used as
                // given.
                defaultMetadata.Image = AddCDNPrefix(appFeed.feedmetadata[LanguageHelper.DefaultLanguage].img);
                defaultMetadata.Title = appFeed.feedmetadata[LanguageHelper.DefaultLanguage].title;
                result.AppFeedMetadata[LanguageHelper.DefaultLanguage] = defaultMetadata;
            }
            foreach (var muiData in appFeed.feedmetadata)
            {
                // The default language was handled above, so it is skipped here rather than
                // rebuilt against itself.
                if (muiData.Key == LanguageHelper.DefaultLanguage)
                {
                    continue;
                }
                else
                {
                    FeedMetadata feedMetadata = muiData.Value;
                    // Each empty field takes the default-language value. For example, an entry
                    // with only a title keeps that title and borrows color, description and image
                    // from the default. A non-empty image is prefixed here, while a borrowed one
                    // was already prefixed.
                    AppFeedMetadata itemMetadata = new AppFeedMetadata
                    {
                        Color = string.IsNullOrEmpty(feedMetadata.color) ? defaultMetadata.Color : feedMetadata.color,
                        Description = string.IsNullOrEmpty(feedMetadata.description) ? defaultMetadata.Description : feedMetadata.description,
                        Image = string.IsNullOrEmpty(feedMetadata.img) ? defaultMetadata.Image : AddCDNPrefix(feedMetadata.img),
                        Title = string.IsNullOrEmpty(feedMetadata.title) ? defaultMetadata.Title : feedMetadata.title
                    };
                    result.AppFeedMetadata[muiData.Key] = itemMetadata;
                }
            }
            // The current metadata is chosen in this order: running language, then default
            // language, then the table's first enumerated entry. With no entries it is left unset.
            if (result.AppFeedMetadata.Count > 0)
            {
                result.CurrentAppFeedMetadata = result.AppFeedMetadata.First().Value;
                string curString = LanguageHelper.GetCurrentLanguageString();
                if (result.AppFeedMetadata.ContainsKey(curString))
                {
                    result.CurrentAppFeedMetadata = result.AppFeedMetadata[curString];
                }
                else if (result.AppFeedMetadata.ContainsKey(LanguageHelper.DefaultLanguage))
                {
                    result.CurrentAppFeedMetadata = result.AppFeedMetadata[LanguageHelper.DefaultLanguage];
                }
            }
            // Apps keep the order of appFeed.apps. Ids not found in appItemList are dropped
            // without error, and a repeated id is added once per occurrence.
            foreach (var app in appFeed.apps)
            {
                if (appItemList.ContainsKey(app))
                {
                    result.AppList.Add(appItemList[app]);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the flat app fields, then builds per-language text with the same
        /// default-and-fallback scheme as ToAppFeedItem.
        /// </summary>
        public static AppItem ToAppItem(this AppDatas appData, string appId)
        {
            // For the three Application_Type values tested here, App_url is kept exactly as
            // received. Every other type gets the CDN prefix.
            AppItem result = new AppItem
            {
                AppID = appId,
                DisplayName = appData.name,
                DownloadLink = (appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK) ? appData.App_url : AddCDNPrefix(appData.App_url),
                Category = appData.category,
                LaunchPath = appData.exe,
                InstallFile = appData.install_exe,
                InstallCommand = appData.install_command,
                UninstallCommand = appData.uninstall_command,
                Version = appData.version,
                IsCarousel = appData.isCarousel,
                IsExclusive = appData.isExclusive,
                ProductGuid = appData.product_guid,
                AppType = appData.type,
                DisplayCondition = appData.launch,
                exclude_series = appData.exclude_series,
                include_series = appData.include_series,
                exclude_product_type = appData.exclude_product_type,
                include_product_type = appData.include_product_type,
                isReboot = appData.isReboot,
                ap_aumid = appData.ap_aumid,
                dependencyData = appData.dependencyData,
                wmi_method = appData.wmi_method,
                wmi_parameter = appData.wmi_parameter,
                wmi_return_value = appData.wmi_return_value,
                dt_version_guid = appData.dt_version_guid,
                dt_version_display = appData.dt_version_display,
                hardware_id = appData.hardware_id,
                hardware_id_display = appData.hardware_id_display,
                sw_sys_appid = appData.sw_sys_appid,
                app_sig = appData.app_sig,
                narrator_name = appData.narrator_name
            };
            // Same rule as the feed default: without a default-language entry this stays empty,
            // and other languages inherit its unset values.
            AppItemMuiData defaultMuiData = new AppItemMuiData();
            if (appData.metadata.ContainsKey(LanguageHelper.DefaultLanguage))
            {
                metadata metadata = appData.metadata[LanguageHelper.DefaultLanguage];
                defaultMuiData.Summary = metadata.summary;
                defaultMuiData.Description = metadata.description;
                defaultMuiData.Vendor = metadata.vendor;
                defaultMuiData.Website = metadata.website;
                defaultMuiData.CarouselBadge = metadata.c_badge;
                defaultMuiData.CarouselBanner = metadata.c_banner;
                defaultMuiData.CarouselText = metadata.c_text;
                defaultMuiData.ExclusiveBanner = metadata.e_banner;
                defaultMuiData.ExclusiveText = metadata.e_text;
                // Empty URLs are stored as null, so these three URLs and e_bg never hold an empty
                // string in the default entry.
                defaultMuiData.EULA_url = string.IsNullOrEmpty(metadata.EULA_url) ? null : metadata.EULA_url;
                defaultMuiData.privacy_policy_url = string.IsNullOrEmpty(metadata.privacy_policy_url) ? null : metadata.privacy_policy_url;
                defaultMuiData.terms_of_service_url = string.IsNullOrEmpty(metadata.terms_of_service_url) ? null : metadata.terms_of_service_url;
                defaultMuiData.e_bg = string.IsNullOrEmpty(metadata.e_bg) ? null : AddCDNPrefix(metadata.e_bg);
                defaultMuiData.narrator = metadata.narrator;
                // Copies the list, so the item's list is a separate instance from the source
                // metadata's list.
                defaultMuiData.screenshots_narrator = new List<string>(metadata.screenshots_narrator.ToArray());
                // Same three-type test as DownloadLink: image and content paths for these types
                // are copied without the prefix.
                if (appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK)
                {
                    defaultMuiData.Icon = metadata.icon;
                    defaultMuiData.CarouselCover = metadata.c_cover;
                    defaultMuiData.ExclusiveTile = metadata.e_tile;
                    defaultMuiData.RecommendTile = metadata.r_tile;
                    foreach (string content in metadata.content)
                    {
                        defaultMuiData.Content.Add(content);
                    }
                }
                else
                {
                    defaultMuiData.Icon = AddCDNPrefix(metadata.icon);
                    defaultMuiData.ExclusiveTile = AddCDNPrefix(metadata.e_tile);
                    defaultMuiData.CarouselCover = AddCDNPrefix(metadata.c_cover);
                    defaultMuiData.RecommendTile = AddCDNPrefix(metadata.r_tile);
                    foreach (string content in metadata.content)
                    {
                        defaultMuiData.Content.Add(AddCDNPrefix(content));
                    }
                }
                result.MuiDataTable[LanguageHelper.DefaultLanguage] = defaultMuiData;
            }
            foreach (var muiData in appData.metadata)
            {
                if (muiData.Key == LanguageHelper.DefaultLanguage)
                {
                    continue;
                }
                else
                {
                    metadata metadata = muiData.Value;
                    // For the three listed types, Icon, CarouselCover, ExclusiveTile and
                    // RecommendTile ignore the language's own value and always take the default's.
                    // Other types use their own value, prefixed, when it is non-empty.
                    AppItemMuiData itemMuiData = new AppItemMuiData
                    {
                        Summary = string.IsNullOrEmpty(metadata.summary) ? defaultMuiData.Summary : metadata.summary,
                        Description = string.IsNullOrEmpty(metadata.description) ? defaultMuiData.Description : metadata.description,
                        Vendor = string.IsNullOrEmpty(metadata.vendor) ? defaultMuiData.Vendor : metadata.vendor,
                        Website = string.IsNullOrEmpty(metadata.website) ? defaultMuiData.Website : metadata.website,
                        CarouselBadge = string.IsNullOrEmpty(metadata.c_badge) ? defaultMuiData.CarouselBadge : metadata.c_badge,
                        CarouselBanner = string.IsNullOrEmpty(metadata.c_banner) ? defaultMuiData.CarouselBanner : metadata.c_banner,
                        CarouselText = string.IsNullOrEmpty(metadata.c_text) ? defaultMuiData.CarouselText : metadata.c_text,
                        ExclusiveBanner = string.IsNullOrEmpty(metadata.e_banner) ? defaultMuiData.ExclusiveBanner : metadata.e_banner,
                        ExclusiveText = string.IsNullOrEmpty(metadata.e_text) ? defaultMuiData.ExclusiveText : metadata.e_text,
                        Icon = (string.IsNullOrEmpty(metadata.icon) || appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK) ? defaultMuiData.Icon : AddCDNPrefix(metadata.icon),
                        CarouselCover = (string.IsNullOrEmpty(metadata.c_cover) || appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK) ? defaultMuiData.CarouselCover : AddCDNPrefix(metadata.c_cover),
                        ExclusiveTile = (string.IsNullOrEmpty(metadata.e_tile) || appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK) ? defaultMuiData.ExclusiveTile : AddCDNPrefix(metadata.e_tile),
                        RecommendTile = (string.IsNullOrEmpty(metadata.r_tile) || appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK) ? defaultMuiData.RecommendTile : AddCDNPrefix(metadata.r_tile),
                        EULA_url = string.IsNullOrEmpty(metadata.EULA_url) ? defaultMuiData.EULA_url : metadata.EULA_url,
                        privacy_policy_url = string.IsNullOrEmpty(metadata.privacy_policy_url) ? defaultMuiData.privacy_policy_url : metadata.privacy_policy_url,
                        terms_of_service_url = string.IsNullOrEmpty(metadata.terms_of_service_url) ? defaultMuiData.terms_of_service_url : metadata.terms_of_service_url,
                        e_bg = string.IsNullOrEmpty(metadata.e_bg) ? defaultMuiData.e_bg : AddCDNPrefix(metadata.e_bg),
                        narrator = string.IsNullOrEmpty(metadata.narrator) ? defaultMuiData.narrator : metadata.narrator
                    };
                    // A non-empty screenshot list replaces the default's list; a null or empty one
                    // inherits the default's entries.
                    if (metadata.screenshots_narrator != null && metadata.screenshots_narrator.Count > 0)
                    {
                        itemMuiData.screenshots_narrator = new List<string>(metadata.screenshots_narrator.ToArray());
                    }
                    else
                    {
                        itemMuiData.screenshots_narrator.AddRange(defaultMuiData.screenshots_narrator);
                    }
                    // Content follows the same rule. Each item is prefixed unless the app is one
                    // of the three listed types.
                    if (metadata.content != null && metadata.content.Count > 0)
                    {
                        foreach (string content in metadata.content)
                        {
                            if (appData.type == Application_Type.IRON_SOURCE_DESKTOP || appData.type == Application_Type.IRON_SOURCE_WEB_APP || appData.type == Application_Type.IRON_SOURCE_WEB_LINK)
                            {
                                itemMuiData.Content.Add(content);
                            }
                            else
                            {
                                itemMuiData.Content.Add(AddCDNPrefix(content));
                            }
                        }
                    }
                    else
                    {
                        itemMuiData.Content.AddRange(defaultMuiData.Content);
                    }
                    // The default-language key was skipped above, so adding under this key cannot
                    // collide with the default entry.
                    result.MuiDataTable.Add(muiData.Key, itemMuiData);
                }
            }
            // Same selection order as in ToAppFeedItem: running language, then default language,
            // then the first entry.
            if (result.MuiDataTable.Count > 0)
            {
                result.CurrentMuiData = result.MuiDataTable.First().Value;
                string curString = LanguageHelper.GetCurrentLanguageString();
                if (result.MuiDataTable.ContainsKey(curString))
                {
                    result.CurrentMuiData = result.MuiDataTable[curString];
                }
                else if (result.MuiDataTable.ContainsKey(LanguageHelper.DefaultLanguage))
                {
                    result.CurrentMuiData = result.MuiDataTable[LanguageHelper.DefaultLanguage];
                }
            }
            return result;
        }

        /// <summary>
        /// Null or empty paths pass through unchanged. Anything else is appended to the base, e.g.
        /// "img/a.png" becomes the base followed by "img/a.png". There is no check for a path that
        /// is already absolute.
        /// </summary>
        private static string AddCDNPrefix(string path)
        {
            return !string.IsNullOrEmpty(path) ? CDNPrefixPath + path : path;
        }
        /// <summary>
        /// Builds an account history. App records become AppItems keyed by id, then each device is
        /// linked to the items it lists.
        /// </summary>
        public static ASUSIDHistory ToASUSIDHistory(this ServerASUSIDHistory serverHistory)
        {
            ASUSIDHistory result = new ASUSIDHistory(serverHistory.ASUSID);
            foreach (var record in serverHistory.AppRecordList)
            {
                // Indexer assignment, so a key seen twice keeps the later record.
                result.AppHistoryList[record.Key] = record.Value.ToAppItem(record.Key);
            }
            foreach (ServerDeviceHistory device in serverHistory.DeviceRecordList)
            {
                DeviceHistory currDeivce = new DeviceHistory(device.DeviceID, device.ModelName);
                currDeivce.LastUpdateTime = device.LastUpdateTime;
                // Parses the server time and converts it to local time. If parsing fails, the raw
                // server string assigned just above stays in place.
                try
                {
                    DateTime lastupdatetime = DateTime.Parse(device.LastUpdateTime);
                    lastupdatetime = lastupdatetime.ToLocalTime();
                    currDeivce.LastUpdateTime = lastupdatetime.ToString();
                }
                catch (Exception)
                {

                }
                result.DeviceHistoryList.Add(currDeivce);
                // Removes repeated ids while keeping first-seen order: ["a","b","a"] becomes
                // ["a","b"].
                List<string> deviceAppId = new List<string>();
                foreach (var appId in device.AppGuidList)
                {
                    if (!deviceAppId.Contains(appId))
                    {
                        deviceAppId.Add(appId);
                    }
                }
                foreach (var appGuid in deviceAppId)
                {
                    // Ids with no matching app record are skipped. A device may therefore list
                    // fewer apps than its guid list holds.
                    if (result.AppHistoryList.ContainsKey(appGuid))
                    {
                        currDeivce.InstalledAppList.Add(result.AppHistoryList[appGuid]);
                    }
                }
            }
            return result;
        }
    }
}
