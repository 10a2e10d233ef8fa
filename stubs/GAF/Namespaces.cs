// Stand-in for the GAF plug-in: a namespace of another assembly resolves only through a type in it,
// so each namespace the scripts name in a `using` gets one empty marker type.
namespace GAF { static class Marker { } }
namespace GAF.Animation { static class Marker { } }
namespace GAF.Loader { static class Marker { } }
namespace GAF.Managers { static class Marker { } }
namespace GAF.Modifiers { static class Marker { } }
namespace GAF.Network { static class Marker { } }
namespace GAF.Objects { static class Marker { } }
namespace GAF.Shaders { static class Marker { } }
namespace GAF.Utils { static class Marker { } }
