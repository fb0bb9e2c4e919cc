// Stand-in for the game engine, which is not rebuilt here. src/JsonObject.cs imports the
// engine's namespace and uses nothing from it, so the namespace is all this file holds.
namespace UnityEngine { }
