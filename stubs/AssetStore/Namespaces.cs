// Namespaces of outside code that the game's files name in `using` but take nothing from
// (FSMaterials, FSDataBase, fastJSON, Unibill.Impl.UnibillParser). A namespace exists only with a
// type in it, so each holds one internal marker.
namespace FSMaterials { internal static class Namespace { } }
namespace FSDataBase { internal static class Namespace { } }
namespace fastJSON { internal static class Namespace { } }
namespace Unibill.Impl.UnibillParser { internal static class Namespace { } }
