// Namespaces and alias targets that some files import (GaleLogicOne.Input.cs, GaleLogicOne.AttackAndAir.cs,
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
