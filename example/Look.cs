// `look`: prints what the screen shows (texts, fields, sliders, dropdowns, panels, cursor, OnGUI
// drawings, players), and `look OBJECT`: that object's subtree with its components' values.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;

namespace Example
{
    public static class Look
    {
        public static void Screen(TextWriter o)
        {
            o.WriteLine($"scene {SceneManager.GetActiveScene().name}");
            List<GameObject> all = EngineHost.SceneObjects.Where(go => go).ToList();
            foreach (GameObject go in all)
            {
                Transform parent = go.transform.parent;
                if (parent != null && !parent.gameObject.activeInHierarchy) continue;
                if ((parent != null && parent.GetComponent<Canvas>() != null) || go.name.EndsWith("Panel"))
                    o.WriteLine($"panel {Path(go)} {(go.activeSelf ? "on" : "off")}");
            }
            foreach (GameObject go in all)
            {
                if (!go.activeInHierarchy) continue;
                Text text = go.GetComponent<Text>();
                if (text != null && text.enabled) o.WriteLine($"text {Path(go)} {Quote(text.text)}");
                InputField field = go.GetComponent<InputField>();
                if (field != null) o.WriteLine($"input {Path(go)} {Quote(field.text)}");
                Slider slider = go.GetComponent<Slider>();
                if (slider != null) o.WriteLine($"slider {Path(go)} {F(slider.value)}");
                Dropdown dropdown = go.GetComponent<Dropdown>();
                if (dropdown != null) o.WriteLine($"dropdown {Path(go)} {dropdown.value} {Quote(Shown(dropdown))}");
            }
            o.WriteLine($"cursor {Cursor.lockState} visible={Cursor.visible}");
            List<GuiDraw> drawn = EngineHost.GuiDrawn;
            o.WriteLine($"gui {drawn.Count} drawn");
            foreach (GuiDraw d in drawn) o.WriteLine($"  draw {R(d.rect)}");
            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Player"))
            {
                PhotonView view = go.GetComponent<PhotonView>();
                if (view == null) continue;
                o.WriteLine($"player {Quote(view.Owner?.NickName)} mine={view.IsMine} pos={V(go.transform.position)} yaw={F(go.transform.eulerAngles.y)}");
            }
        }

        public static void Tree(GameObject go, TextWriter o, int depth = 0)
        {
            string indent = new string(' ', depth * 2);
            string state = go.activeSelf ? (go.activeInHierarchy ? "active" : "active, parent hidden") : "inactive";
            o.WriteLine($"{indent}{go.name} [{state}] tag={go.tag} layer={go.layer} pos={V(go.transform.position)} rot={V(go.transform.eulerAngles)} local={V(go.transform.localPosition)}");
            foreach (Component c in go.GetComponents<Component>())
                if (!(c is Transform)) o.WriteLine($"{indent}  + {Describe(c)}");
            foreach (Transform child in go.transform) Tree(child.gameObject, o, depth + 1);
        }

        static string Describe(Component c)
        {
            string s = c.GetType().Name;
            switch (c)
            {
                case Text t: s += $" text={Quote(t.text)} color={C(t.color)}"; break;
                case Image i: s += $" color={C(i.color)}"; break;
                case Slider sl: s += $" value={F(sl.value)}"; break;
                case InputField f: s += $" text={Quote(f.text)}"; break;
                case Dropdown d: s += $" value={d.value} shown={Quote(Shown(d))} options={d.options.Count}"; break;
                case Button b: s += $" interactable={b.IsInteractable()}"; break;
                case Animator a: s += $" state={StateOf(a)} {Parameters(a)}"; break;
                case AudioSource a: s += $" playing={a.isPlaying} clip={a.clip?.name}"; break;
                case Camera cam: s += $" fov={F(cam.fieldOfView)}"; break;
                case CapsuleCollider cc: s += $" height={F(cc.height)}"; break;
                case Rigidbody rb: s += $" gravity={rb.useGravity}"; break;
                case PhotonView pv: s += $" owner={Quote(pv.Owner?.NickName)} mine={pv.IsMine}"; break;
            }
            if (c is Behaviour behaviour) s += $" enabled={behaviour.enabled}";
            if (c is Collider collider) s += $" enabled={collider.enabled}";
            return s;
        }

        static string StateOf(Animator a)
        {
            if (a.runtimeAnimatorController != null && Scenes.StateNames.TryGetValue(a.runtimeAnimatorController, out List<string> names))
                foreach (string name in names)
                    if (a.GetCurrentAnimatorStateInfo(0).IsName(name)) return name;
            return "-";
        }

        static string Parameters(Animator a)
        {
            var parts = new List<string>();
            foreach (AnimatorControllerParameter p in a.parameters)
            {
                switch (p.type)
                {
                    case AnimatorControllerParameterType.Float: parts.Add($"{p.name}={F(a.GetFloat(p.name))}"); break;
                    case AnimatorControllerParameterType.Int: parts.Add($"{p.name}={a.GetInteger(p.name)}"); break;
                    default: parts.Add($"{p.name}={a.GetBool(p.name)}"); break;
                }
            }
            return string.Join(" ", parts);
        }

        static string Shown(Dropdown d) => d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "";

        public static string Path(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
        static string C(Color c) => $"({F(c.r)}, {F(c.g)}, {F(c.b)}, {F(c.a)})";
        static string R(Rect r) => $"({F(r.x)}, {F(r.y)}, {F(r.width)}, {F(r.height)})";
    }
}
