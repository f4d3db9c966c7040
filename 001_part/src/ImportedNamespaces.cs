// Namespaces and alias targets that some files import (GaleLogicOne.3.cs, GaleLogicOne.5.cs,
// P1BossKoboldLogic.cs, SlimeLogic.cs) but take nothing from.

namespace PT_META_2 { }
namespace HydroGame { }
namespace SetBoy { }
namespace FSM_3 { }
namespace PT_XMLReader { }

public static class TextIOManager
{
    public enum TimelineMode { }
    public enum DataType { }
}

public static class CutsceneLogicTwo
{
    public enum CutsceneMode { }
}
