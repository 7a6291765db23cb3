/*
 * Pairs a guideline identifier with its details object, built either directly or from an
 * RplGuidelines reply, and renders only the identifier as text.
 */
using System.Text;
using Zalrevel.Usb.Messages.Replies;

namespace Zalrevel.Usb
{
    public class GuidelineInformation
    {
        public string GuidelineId { get; protected set; }

        public Messages.CommunicationObjects.GuidelineDetails GuidelineDetails { get; protected set; }

        internal GuidelineInformation(string guidelineId, Messages.CommunicationObjects.GuidelineDetails guidelineDetails)
        {
            this.GuidelineId = guidelineId;
            this.GuidelineDetails = guidelineDetails;
        }

        internal GuidelineInformation(RplGuidelines rplGuidelines) : this(rplGuidelines.GuidelineId, 
            rplGuidelines.GuidelineDetails) { }

        public override string ToString()
        {
            // A null identifier yields an empty string, and the details are never included in the
            // text.
            var sb = new StringBuilder(GuidelineId ?? "");

            return sb.ToString();
        }
    }
}
