/*
 * Plain data holders for three action kinds: a resting duration, a fishing setup (the
 * ResourceSource fished, its duration and the InventoryItem used as the tool) and a teleport
 * target given as an IEntry.
 */
namespace fs {
    public sealed class RestingData {
        public float duration;

        public RestingData ( float duration ) {
            this.duration = duration;
        }
    }

    public sealed class FishingData {
        public float duration;
        public ResourceSource resourceSource;
        public InventoryItem tool;

        /// <summary>
        /// The parameter order is source, duration, tool, which differs from the field declaration
        /// order.
        /// </summary>
        public FishingData ( ResourceSource resourceSource, float duration, InventoryItem tool ) {
            this.resourceSource = resourceSource;
            this.duration = duration;
            this.tool = tool;
        }
    }

    public sealed class TeleportationData {
        public IEntry entry;

        public TeleportationData ( IEntry entry ) {
            this.entry = entry;
        }
    }
}
