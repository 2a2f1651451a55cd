// `show`: the scene as a player sees it, as text. Active objects in their hierarchy, world positions
// of the objects in the world, texts, buttons and whether they can be pressed; cards in one line each.
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Show
{
    /// <summary>
    /// Builds the text a frame at a time: the scene name as a heading, then each active root object
    /// with its active descendants, indented under their parents.
    /// </summary>
    public static string Scene()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("== " + SceneManager.GetActiveScene().name + " ==");
        // A camera moved from the origin (a scroll) shifts the view of the world.
        Camera cam = Camera.main;
        // The line is printed only when x or y is not zero, so a camera resting at the origin adds
        // nothing and any printed position is shifted by the camera's offset.
        if (cam != null && (cam.transform.position.x != 0 || cam.transform.position.y != 0)) sb.AppendLine("Main Camera" + pos(cam.gameObject));
        // Cameras are left out of the tree; the one line above is all the output says about the
        // main camera.
        foreach (GameObject root in Engine.Objects.Where(g => g.transform.parent == null && g.activeSelf && g.GetComponent<Camera>() == null))
        {
            // IsHandler is tried only on roots that carry a MonoBehaviour at all.
            if (root.GetComponent<MonoBehaviour>() != null && IsHandler(root)) continue;
            // Everything under the root named Canvas is treated as UI, and that flag is passed
            // down to every descendant.
            describe(sb, root, 0, root.name == "Canvas");
        }
        // TrimEnd drops the newline that AppendLine leaves after the last object.
        return sb.ToString().TrimEnd();
    }

    // The handlers that UR keeps across scenes are not on screen.
    static bool IsHandler(GameObject g)
    {
        return g.GetComponent<httpHandler>() != null || g.GetComponent<wsHandler>() != null || g.GetComponent<wrtcHandler>() != null
            || g.GetComponent<cardHandler>() != null || g.GetComponent<cryptoHandler>() != null || g.GetComponent<soundHandler>() != null;
    }

    /// <summary>
    /// Only x and y are printed, to one decimal place, and a trailing .0 is dropped: (1.0, -3.46)
    /// prints " at (1, -3.5)".
    /// </summary>
    static string pos(GameObject g)
    {
        Vector3 p = g.transform.position;
        return " at (" + p.x.ToString("0.#") + ", " + p.y.ToString("0.#") + ")";
    }

    /// <summary>
    /// Returns an empty string for white, so colour is only reported when it differs from the
    /// default.
    /// </summary>
    static string colour(Color c) { return c == Color.white ? "" : " " + c; }

    /// <summary>
    /// Writes one line for g and recurses into its children. For a card, a field card or a card
    /// back, the line is complete, and the children are not listed.
    /// </summary>
    static void describe(StringBuilder sb, GameObject g, int depth, bool ui)
    {
        // An inactive object is skipped along with all of its children.
        if (!g.activeSelf) return;
        // Empty objects that the scripts instantiate (drop points and the like) are invisible.
        if (g.name.EndsWith("(Clone)") && g.transform.childCount == 0 && g.GetComponents<Component>().Length == 1) return;
        StringBuilder line = new StringBuilder(g.name);
        // whole is true for the three card kinds. It is cleared below for ordinary objects, so
        // their children are listed too.
        bool whole = true;
        CardHand hand = g.GetComponent<CardHand>();
        CardField field = g.GetComponent<CardField>();
        if (hand != null)
            line.Append(": card \"" + hand.cNametMesh.text + "\" cost " + hand.cCostMesh.text + colour(hand.cCostMesh.color) + ", atk " + hand.cAtckMesh.text + ", hp " + hand.cHpMesh.text
                + " (" + hand.cDescMesh.text + ")");
        else if (field != null)
        {
            combatEffects fx = g.GetComponent<combatEffects>();
            // Each set flag adds a space and its name, so a card with only taunt and aegis gets "
            // taunt aegis".
            string keywords = (fx.taunt ? " taunt" : "") + (fx.aegis ? " aegis" : "") + (fx.lifeLeech ? " lifeLeech" : "") + (fx.intangible ? " intangible" : "");
            line.Append(": field card \"" + field.cNametMesh.text + "\" atk " + field.cAtckMesh.text + colour(field.cAtckMesh.color) + ", hp " + field.cHpMesh.text + colour(field.cHpMesh.color)
                + keywords + (field.PlayerCard && field.canAttack_turn ? ", can attack" : "") + (field.cHighlight.activeSelf ? ", highlighted" : ""));
        }
        else if (g.GetComponent<enemyBackCard>() != null) line.Append(": card back");
        else
        {
            whole = false;
            foreach (Component c in g.GetComponents<Component>())
            {
                switch (c)
                {
                    case Button b:
                        TMP_Text label = g.GetComponentInChildren<TMP_Text>();
                        // The child label is shown only when it differs from the object's name, so
                        // a button named Done whose text is "Done" prints as "Done [button]". A
                        // button also sets whole, which hides the children that hold its label.
                        line.Append(" [button" + (label != null && label.text != g.name ? " \"" + label.text + "\"" : "") + (b.interactable ? "" : ", can't be pressed") + "]");
                        whole = true;
                        break;
                    case TMP_InputField f: line.Append(" [text field \"" + f.text + "\"]"); break;
                    case Slider s: line.Append(" [slider " + s.value.ToString("0.##") + "]"); break;
                    case Scrollbar s: line.Append(" [scrollbar " + s.value.ToString("0.##") + "]"); break;
                    case TMP_Text t: line.Append(" \"" + t.text + "\"" + colour(t.color)); break;
                    case Image i: line.Append(colour(i.color)); break;
                    case SpriteRenderer r: line.Append((r.sprite != null ? " sprite " + r.sprite.name : "") + colour(r.color) + (r.enabled ? "" : " (hidden)")); break;
                    case Light2D l: line.Append(l.enabled ? " light on" : " light off"); break;
                    case AudioSource a: if (a.isPlaying && a.clip != null) line.Append(" playing " + a.clip.name); break;
                }
            }
        }
        // World objects always get a position. Inside the Canvas, only CardSelect entries get one,
        // and it is written as "at screen".
        if (!ui || g.GetComponent<CardSelect>() != null)
        {
            if (ui) line.Append(pos(g).Replace(" at ", " at screen "));
            else line.Append(pos(g));
        }
        // Indents two spaces per level of depth.
        sb.Append(new string(' ', depth * 2)).AppendLine(line.ToString());
        if (whole) return;
        for (int i = 0; i < g.transform.childCount; i++) describe(sb, g.transform.GetChild(i).gameObject, depth + 1, ui);
    }
}
