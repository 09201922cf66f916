using System;
using System.Linq;
using System.Reflection;
using I2.Loc;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What a scene would hold for a test (scenes are not written): blank objects wired into the game's
// screens, and the moves a test makes on the game around them.
static class Scene
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static FieldInfo FieldOf(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, Fields);
            if (f != null)
            {
                return f;
            }
        }
        throw new ArgumentException(field);
    }

    // Sets a field a scene would wire (private serialized fields included).
    public static T Wire<T>(T target, string field, object value)
    {
        FieldOf(target, field).SetValue(target, value);
        return target;
    }

    public static T Field<T>(object target, string field)
    {
        return (T)FieldOf(target, field).GetValue(target);
    }

    public static GameObject Node(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    // A blank child holding T; a label also gets its localize parts.
    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        return (T)Child(parent, name, typeof(T));
    }

    public static Component Child(GameObject parent, string name, Type type)
    {
        GameObject go = Node(name, parent);
        if (typeof(Text).IsAssignableFrom(type))
        {
            go.AddComponent<Localize>();
            go.AddComponent<LocalizationParamsManager>();
        }
        return go.AddComponent(type);
    }

    public static GameObject Holder(string name, GameObject parent, params Type[] parts)
    {
        GameObject go = Node(name, parent);
        foreach (Type part in parts)
        {
            go.AddComponent(part);
        }
        return go;
    }

    // Fills the scene-wired fields (public or [SerializeField], a component or object, still empty)
    // with blank children, and theirs in turn down to depth.
    public static T Fill<T>(T c, int depth = 1, params string[] skip) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                bool wired = f.IsPublic || f.IsDefined(typeof(SerializeField));
                if (!wired || (f.GetValue(c) is UnityEngine.Object o && o != null) || ft.IsAbstract || skip.Contains(f.Name))
                {
                    continue;
                }
                if (ft == typeof(GameObject))
                {
                    f.SetValue(c, Node(f.Name, c.gameObject));
                }
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    Component child = Child(c.gameObject, f.Name, ft);
                    if (depth > 0)
                    {
                        Fill(child, depth - 1);
                    }
                    f.SetValue(c, child);
                }
            }
        }
        return c;
    }

    // T on a new object under parent, left inactive for the caller to wire: its unset engine fields
    // (public or serialized objects, components and sprites) filled with blank ones.
    public static T Blank<T>(Transform parent = null, string name = null) where T : Component
    {
        GameObject go = Node(name ?? typeof(T).Name, parent?.gameObject, false);
        return FillEngine(go.GetComponent<T>() ?? go.AddComponent<T>());
    }

    public static T FillEngine<T>(T c) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                string space = ft.Namespace ?? "";
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) as UnityEngine.Object != null || ft.IsAbstract
                    || !(space.StartsWith("UnityEngine") || space == "I2.Loc"))
                {
                    continue;
                }
                if (ft == typeof(Sprite) || ft == typeof(Sprite[]))
                {
                    Sprite sprite = Resources.Load<Sprite>(f.Name);
                    f.SetValue(c, ft.IsArray ? new[] { sprite } : (object)sprite);
                }
                else if (ft == typeof(GameObject))
                {
                    f.SetValue(c, Child<Text>(c.gameObject, f.Name).gameObject);
                }
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    f.SetValue(c, Child(c.gameObject, f.Name, ft == typeof(Localize) ? typeof(Text) : ft).gameObject.GetComponent(ft));
                }
            }
        }
        return c;
    }

    static int _assets;

    // A prefab as the scene's assets hold it: a blank asset object (a new one for each world).
    public static GameObject Asset(string name)
    {
        return (GameObject)Resources.Load("Prefabs/Tests/" + name + ++_assets);
    }

    // A dialog as a scene holds it (hidden until shown): T on a generic dialog, T's fields filled.
    public static T Dialog<T>(GameObject root = null, params string[] skip) where T : Component
    {
        root = root ?? Node(typeof(T).Name, null, false);
        Wire(root.AddComponent<GenericDialog>(), "dialog", Holder("Dialog", root, typeof(CanvasGroup)));
        return Fill(root.GetComponent<T>() ?? root.AddComponent<T>(), 1, skip);
    }

    // The main scene's dialog manager, its generic dialog (with its title label) hidden.
    public static DialogManager Dialogs()
    {
        GameObject go = Node("DialogManager", null, false);
        DialogManager dialogs = Fill(go.AddComponent<DialogManager>());
        Field<GameObject>(dialogs.genericDialog, "dialog").AddComponent<CanvasGroup>();
        Field<Localize>(dialogs.genericDialog, "title").gameObject.AddComponent<Text>();
        dialogs.genericDialog.gameObject.SetActive(false);
        go.SetActive(true);
        return dialogs;
    }

    // The prefab at path, as the game loads it, holding T (added once).
    public static T GivePrefab<T>(string path) where T : Component
    {
        GameObject prefab = (GameObject)Resources.Load(path);
        return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
    }

    // The prefabs the guides put over the main scene: blocker, finger, arrow, spotlight, the
    // character dialogs and the big text.
    public static void GuidePrefabs()
    {
        GivePrefab<TapBlocker>("Prefabs/FTUE/TapBlocker");
        GivePrefab<TapFinger>("Prefabs/FTUE/TapFinger");
        GivePrefab<TapArrow>("Prefabs/FTUE/TapArrow");
        GivePrefab<OverlayWithCutout>("Prefabs/FTUE/SpotlightOverlay");
        foreach (string side in new[] { "Left", "Right" })
        {
            CharacterDialog dialog = Fill(GivePrefab<CharacterDialog>("Prefabs/FTUE/" + side + "CharacterDialog"));
            dialog.gameObject.AddComponent<CanvasGroup>();
            dialog.possibleSprites = new[] { Resources.Load<Sprite>("Sprites/Characters/cena") };
        }
        EpicElement bigText = GivePrefab<EpicElement>("Prefabs/BigText");
        bigText.gameObject.AddComponent<Text>();
        Wire(BigTextManager.instance, "_epicElementPrefab", bigText);
    }

    // The main scene's bottom menu with its tab buttons.
    public static void Menu()
    {
        GameObject menu = Node("BottomMenu", null, false);
        foreach (BottomMenu.Tab tab in new[] { BottomMenu.Tab.Player, BottomMenu.Tab.Teammates, BottomMenu.Tab.Events, BottomMenu.Tab.Shop })
        {
            Fill(Node(tab + "Button", menu).AddComponent<BottomMenuButton>());
        }
        menu.AddComponent<BottomMenu>();
        menu.SetActive(true);
    }

    // The main scene's game controller (inactive): its canvases, its dialogs blank and hidden, and
    // the guides' prefabs.
    public static GameController Controller()
    {
        GuidePrefabs();
        GameController game = Node("GameController", null, false).AddComponent<GameController>();
        foreach (FieldInfo f in typeof(GameController).GetFields().Where(f => typeof(MonoBehaviour).IsAssignableFrom(f.FieldType)))
        {
            f.SetValue(game, Fill((Component)Node(f.Name, null, false).AddComponent(f.FieldType), 0));
        }
        game.rootCanvas = Node("RootCanvas").AddComponent<Canvas>();
        game.hudCanvas = Node("HUDCanvas").AddComponent<Canvas>();
        game.dialogCanvas = Node("DialogCanvas").AddComponent<Canvas>();
        game.iconLayerCanvas = Node("IconLayer").transform;
        game.screenBlocker = Node("ScreenBlocker").AddComponent<SpriteRenderer>();
        return game;
    }

    // The reveal dialog as the main scene holds it, built out, and the card prefabs the card
    // manager builds its cards from.
    public static RevealCardDialog Reveal()
    {
        CardManager cards = CardManager.instance;
        TeammatePanel wrestler = Fill(Asset("TeammatePanel").AddComponent<TeammatePanel>());
        GameObject art = Holder("Art", wrestler.gameObject, typeof(AlliedCombatantImage));
        Fill(art.GetComponent<AlliedCombatantImage>());
        Holder("Background", art, typeof(AlliedCombatantBackground));
        Wire(cards, "wrestlerPanelPrefab", wrestler);
        foreach (var (field, type) in new[] { ("softCurrencyPrefab", typeof(SoftCurrencyPanel)), ("hardCurrencyPrefab", typeof(HardCurrencyPanel)),
            ("perkPointPrefab", typeof(PerkPointPanel)), ("otherCurrencyPrefab", typeof(CurrencyPanel)), ("attirePanelPrefab", typeof(AttirePanel)) })
        {
            GameObject prefab = Asset(type.Name);
            prefab.AddComponent<Image>();
            Wire(cards, field, Fill((Component)prefab.AddComponent(type)));
        }

        GameObject root = Node("RevealCardDialog", null, false);
        RevealCardDialog reveal = root.AddComponent<RevealCardDialog>();
        Wire(reveal, "skipButton", Child<Button>(Node("SkipHolder", root), "Skip"));
        Wire(reveal, "adForCardButton", Holder("AdButton", root, typeof(RequestAdViewButton)).GetComponent<Button>());
        GameObject summary = Holder("Summary", root, typeof(CanvasGroup));
        Holder("Scroll", summary, typeof(ScrollRect)).GetComponent<ScrollRect>().content = (RectTransform)Node("Content", summary).transform;
        Wire(reveal, "summaryArea", summary.transform);
        GameObject gained = Node("Gained", root);
        Holder("Shard", gained, typeof(Image));
        Wire(reveal, "gainedFragmentsContainer", gained.transform);
        foreach (string label in new[] { "newCardText", "upgradeAvailableText", "challengerDefeatedLabel" })
        {
            Wire(reveal, label, Holder(label, root, typeof(Text), typeof(EpicElement)).GetComponent<Text>());
        }
        GameObject flash = Asset("RevealFlash");
        flash.AddComponent<CanvasGroup>();
        Wire(reveal, "revealCardFlashPrefab", flash);
        Wire(reveal, "cardBackPrefab", Fill(Asset("CardBack").AddComponent<CardBack>()));
        Dialog<RevealCardDialog>(root);
        GameObject info = Holder("Info", root, typeof(CardInfoPanel));
        Fill(info.GetComponent<CardInfoPanel>());
        Child<Text>(info, "Name").gameObject.AddComponent<CardName>();
        Child<Text>(info, "Subtitle").gameObject.AddComponent<CardSubtitle>();
        Holder("Stars", info, typeof(StarContainer));
        Fill(Holder("PackName", root, typeof(CardPackNameContainer)).GetComponent<CardPackNameContainer>());
        Fill(Holder("Cash", root, typeof(CashContainer)).GetComponent<CashContainer>());
        foreach (Type counter in new[] { typeof(HardCurrencyText), typeof(EventTokenText), typeof(PerkPointText) })
        {
            GameObject container = Holder(counter.Name, root, typeof(CurrencyContainer));
            Fill(container.GetComponent<CurrencyContainer>());
            Holder("Text", container, typeof(Text), counter);
        }
        return reveal;
    }

    // Taps the reveal (its screen-wide button) until it has shown every card and closed.
    public static void TapThrough(RevealCardDialog reveal)
    {
        for (int i = 0; i < 100 && reveal.gameObject.activeSelf; i++)
        {
            reveal.ScreenTapped();
            TestGame.Seconds(0.5);
        }
        Assert.False(reveal.gameObject.activeSelf);
    }

    // Boots and lets the loading routine run on a few frames past the save's load.
    public static void Boot(string folder = null)
    {
        TestGame.Boot(folder);
        TestGame.Frames(10);
    }

    public static void TapUntil(Func<bool> done, double maxSeconds = 60)
    {
        TestGame.RunUntil(() =>
        {
            Program.Tap();
            return done();
        }, maxSeconds);
    }

    // Sets the server's clock, as the server tells it to the game.
    public static void Clock(DateTime time)
    {
        BackendManager.instance.SetServerTime(time.ToString("O"));
    }

    public static double Coins() => InventoryManager.instance.InventoryOfItem("coin");

    public static double Gold() => InventoryManager.instance.InventoryOfItem("gold");

    // Puts the run at a stage through the save state, as a returning player's save would.
    public static void GoToStage(int stage)
    {
        ISaveState state = SaveManager.instance.SaveState;
        state.SetValue("opponents.stage", stage, "general");
        OpponentManager.instance.LoadFromSaveState(state);
    }
}
