using System.IO;
using ProtectorNet.Db;
using ServiceStack.WebHost.Endpoints;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// A base class for notifications which contains all of the image creation logic
    /// </summary>
    public class NotificationFactoryBase
    {
        /// <summary>
        /// Gets the relative url of the profile picture for the user of a card.
        /// Returns null if the card has no user or the image doesn't exist on disk.
        /// </summary>
        /// <param name="card">The card to get the image for</param>
        /// <returns>The url of the user's profile picture or null if no image was present</returns>
        internal string GetImageForUserCard(Card card)
        {
            // Returns null for a missing card or user before touching the host path provider.
            if (card == null || card.User == null) return null;
            var s = EndpointHost.VirtualPathProvider;
            // The file is checked under its on-disk casing but the url is returned in lower case,
            // so it depends on the web server matching paths without regard to case.
            if (File.Exists(Path.Combine(Path.Combine(s.RootDirectory.RealPath, @"content\Uploads\UserProfilePictures\"), card.User.Id + ".png")))
                return "/content/uploads/userprofilepictures/" + card.User.Id + ".png";

            return null;
        }
    }
}
