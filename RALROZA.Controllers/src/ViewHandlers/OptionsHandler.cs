/*
 * Two options routes, neither requiring authorization, handle settings requests from the view.
 * Saving settings validates the submitted object, may switch the native window to full screen,
 * then persists it through the session. Setting a configuration override checks the target value
 * and the brand's URL permission, then rewrites the override file as one comma-separated line.
 */
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Utility.Enums;
using System;
using System.Text.Json;

namespace RALROZA.Controllers.ViewHandlers
{
    public class OptionsHandler : RouteHandler
    {
        [ViewRoute("options/saveSettings", AuthorizationLevel.None)]
        public Response SaveSettings(Request<SaveSettings> request)
        {
            SaveSettingsR resp = new SaveSettingsR();
            SaveSettings data = request.Data;
            // A failed check returns BadRequest with the validator's error text, so nothing is
            // saved and full screen is untouched.
            if (!data.NewSettings.ValidateSettings(data.NewSettings, out string? errors))
            {
                Log.Error("Invalid settings value submitted! Error was: " + errors);
                return request.ErrorResponse(Status.BadRequest, errors);
            }

            // Only a change from off to on triggers the native call; switching full screen off
            // here makes no native call.
            if (AppSession.AppSettings.FullScreenOpen != request.Data.NewSettings.FullScreenOpen && request.Data.NewSettings.FullScreenOpen)
            {
                switch (App.Platform)
                {
                    // Other platforms skip the native toggle but still save the setting below.
                    case Platform.Windows: App.PlatformFactory.CreateNativeOptionsHandler().ToggleFullScreen(request.Data.NewSettings.FullScreenOpen); break;
                    default:
                        break;
                }
            }

            // Persisting runs last, after validation and any full-screen switch.
            AppSession.SaveSettings(data.NewSettings);
            return request.Response(resp);
        }

        [ViewRoute("options/setConfigurationOverride", AuthorizationLevel.None)]
        public Response SetConfigurationOverride(Request<SetConfigurationOverride> request)
        {
            SetConfigurationOverrideR resp = new SetConfigurationOverrideR();
            SetConfigurationOverride data = request.Data;

            // Rejects any value with no matching SettingsTarget member, such as an integer cast to
            // the enum type.
            if (!Enum.IsDefined(typeof(RALROZA.Common.SettingsTarget), data.NewValue))
            {
                Exception ex = new Exception("The provided new value is invalid!");
                Log.Error(ex);
                return request.ErrorResponse(Status.BadRequest, ex);
            }

            // Blank or whitespace overrides pass whatever the brand allows; only a non-blank URL
            // needs the brand permission.
            if (!string.IsNullOrWhiteSpace(data.LinkingSiteUrlOverride) && !ReaderApplication.Current.AppBranding.AppCanOverrideUrls)
            {
                Exception ex = new Exception("Editing LinkingSiteUrlOverride value is not allowed for this brand!");
                Log.Error(ex);
                return request.ErrorResponse(Status.BadRequest, ex);
            }

            if (!string.IsNullOrWhiteSpace(data.ServerUrlOverride) && !ReaderApplication.Current.AppBranding.AppCanOverrideUrls)
            {
                Exception ex = new Exception("Editing ServerUrlOverride value is not allowed for this brand!");
                Log.Error(ex);
                return request.ErrorResponse(Status.BadRequest, ex);
            }

            try
            {
                // If the delete succeeds but the write then fails, no override file is left and
                // the catch returns BadRequest.
                if (System.IO.File.Exists(ReaderApplication.Current.ConfigOverridePath))
                {
                    System.IO.File.Delete(ReaderApplication.Current.ConfigOverridePath);
                }
                // String.Join writes null entries as empty, so value 2, server "a" and no linking
                // URL give "2,a,".
                string[] strings = { ((int)data.NewValue).ToString(), data.ServerUrlOverride, data.LinkingSiteUrlOverride };
                System.IO.File.WriteAllText(ReaderApplication.Current.ConfigOverridePath, string.Join(",", strings));
            }
            catch (Exception e)
            {
                Log.Error(e);
                return request.ErrorResponse(Status.BadRequest, e);
            }

            return request.Response(resp);
        }
    }

}
