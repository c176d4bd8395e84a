using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Utility.Enums;

namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// Opens resources and links in the platform's media viewer. OpenDoc returns false when the
    /// document could not be shown online, so the caller falls back to OpenDocOffline.
    /// </summary>
    public interface INativeMediaHandler
    {
        void OpenUrl(string url);

        void OpenVuforiaLink(string dataStringData);

        bool OpenDoc(string pageContent, string title, ResourceType type, bool silent = false);

        void OpenArgumentResource(IResource resource, IResourceMeta meta, string query);

        void OpenDocOffline(IResource resource, IResourceMeta meta);

        void OpenDocOffline(byte[] resource, ResourceType type, string title);

        void SetDefault(Languages lang);
    }
}
