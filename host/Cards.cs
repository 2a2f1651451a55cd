// The card prefabs, built from src/Resources/Prefabs/Cards/cards.json: for each row a CardGeneral object
// (its effects and customTargetting), a hand card and a field card, as the editor's prefabs would hold
// them. Only the CardGeneral prefab is registered under Prefabs/Cards, where cardHandler loads it.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using static Build;

static class Cards
{
    /// <summary>
    /// For each row, a cId of 7 is registered as "Prefabs/Cards/07". The "00" format pads to at
    /// least two digits, so a cId of 123 stays "123".
    /// </summary>
    public static void Build()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Prefabs", "Cards", "cards.json");
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
        foreach (JsonElement row in doc.RootElement.EnumerateArray())
        {
            CardGeneral card = general(row);
            // The hand and field cards are built after the general object because they point back
            // to it through cGenRef and take its name and cId.
            card.cHandRef = hand(card, row.GetProperty("description").GetString());
            card.cFieldRef = field(card, row.GetProperty("keywords").EnumerateArray().Select(k => k.GetString()).ToArray());
            // Only the general object is registered. The hand and field cards are reached through
            // cHandRef and cFieldRef.
            Engine.AddAsset("Prefabs/Cards/" + card.cId.ToString("00"), card.gameObject);
        }
    }

    static CardGeneral general(JsonElement row)
    {
        CardGeneral card = Add<CardGeneral>(row.GetProperty("cName").GetString());
        card.cId = row.GetProperty("cId").GetInt32();
        // The object name was taken from the row's cName when the object was added, so cName
        // matches it.
        card.cName = card.name;
        card.cCost = row.GetProperty("cCost").GetInt32();
        card.cAtck = row.GetProperty("cAtck").GetInt32();
        card.cHp = row.GetProperty("cHp").GetInt32();
        foreach (JsonElement e in row.GetProperty("effects").EnumerateArray())
        {
            effectActivation activation = card.gameObject.AddComponent<effectActivation>();
            // Enum.Parse is case-sensitive and throws on a name the enum lacks, so one bad row
            // stops the whole build.
            activation.activation = Enum.Parse<effectActivation.Activation>(e.GetProperty("activation").GetString());
            activation.isSpell = e.GetProperty("isSpell").GetBoolean();
            activation.fieldTarget = Enum.Parse<effectActivation.FieldTarget>(e.GetProperty("fieldTarget").GetString());
            activation.cardTarget = Enum.Parse<effectActivation.CardTarget>(e.GetProperty("cardTarget").GetString());
            activation.delay = e.GetProperty("delay").GetSingle();
            // The type must be named in full, namespace included, and be in effectParent's
            // assembly. An unknown name throws rather than returning null, and a type that is not
            // an effectParent fails the cast.
            activation.effect = (effectParent)card.gameObject.AddComponent(typeof(effectParent).Assembly.GetType(e.GetProperty("type").GetString(), true));
            foreach (JsonProperty f in e.GetProperty("fields").EnumerateObject())
                Set(activation.effect, f.Name, f.Value.GetInt32());
        }
        int[] ids = row.GetProperty("customTargetIds").EnumerateArray().Select(i => i.GetInt32()).ToArray();
        // The customTargetting component exists only when the row lists ids, so its absence means
        // no custom targets.
        if (ids.Length > 0) card.gameObject.AddComponent<customTargetting>().customTargetIds = ids.ToList();
        return card;
    }

    static CardHand hand(CardGeneral card, string description)
    {
        CardHand h = Add<CardHand>(card.name + " (hand)");
        h.gameObject.AddComponent<Rigidbody2D>();
        h.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 5.5f);
        Transform t = h.transform;
        h.cGenRef = card;
        h.cBckg = Sprite("Background", t, 0, 0, "cardBackground").gameObject;
        h.cSprite = Sprite("Art", t, 0, 0.8f, "art" + card.cId.ToString("00")).gameObject;
        h.cNametMesh = Text("Name", t, 0, -0.6f);
        h.cCostMesh = Text("Cost", t, -1.6f, 2.4f);
        h.cDescMesh = Text("Description", t, 0, -1.5f, description);
        h.cAtckMesh = Text("Attack", t, -1.6f, -2.4f);
        h.cHpMesh = Text("Health", t, 1.6f, -2.4f);
        h.constantPart = Add<ParticleSystem>("ConstantParticles", t);
        h.movePart = Add<ParticleSystem>("MoveParticles", t);
        return h;
    }

    static CardField field(CardGeneral card, string[] keywords)
    {
        CardField f = Add<CardField>(card.name + " (field)");
        combatEffects fx = f.gameObject.AddComponent<combatEffects>();
        // Keywords match exactly and case-sensitively. Any other keyword is ignored.
        fx.lifeLeech = keywords.Contains("lifeLeech");
        fx.taunt = keywords.Contains("taunt");
        fx.intangible = keywords.Contains("intangible");
        fx.aegis = keywords.Contains("aegis");
        f.gameObject.AddComponent<Rigidbody2D>();
        f.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 5);
        Transform t = f.transform;
        f.cGenRef = card;
        f.cBckg = Sprite("Background", t, 0, 0, "fieldBackground").gameObject;
        f.cSprite = Sprite("Art", t, 0, 0.5f, "art" + card.cId.ToString("00")).gameObject;
        f.cHighlight = Sprite("Highlight", t, 0, 0, "highlight").gameObject;
        // The highlight starts hidden.
        f.cHighlight.SetActive(false);
        f.cNametMesh = Text("Name", t, 0, -1);
        f.cCostMesh = Text("Cost", t, -1.6f, 2.2f);
        f.cAtckMesh = Text("Attack", t, -1.6f, -2.2f);
        f.cHpMesh = Text("Health", t, 1.6f, -2.2f);
        f.summonPart = Add<ParticleSystem>("SummonParticles", t);
        f.summonTrail = Add<ParticleSystem>("SummonTrail", t);
        f.highlightPart1 = Add<ParticleSystem>("HighlightParticles1", t);
        f.highlightPart2 = Add<ParticleSystem>("HighlightParticles2", t);
        f.impactPart1 = Add<ParticleSystem>("ImpactParticles1", t);
        f.impactPart2 = Add<ParticleSystem>("ImpactParticles2", t);
        f.impactPart3 = Add<ParticleSystem>("ImpactParticles3", t);
        f.deathPart1 = Add<ParticleSystem>("DeathParticles1", t);
        f.deathPart2 = Add<ParticleSystem>("DeathParticles2", t);
        f.aegisSprite = Sprite("AegisIcon", t, 1.6f, 2.2f, "aegis").gameObject;
        f.shieldSprite = Sprite("TauntIcon", t, 0, 2.2f, "taunt").gameObject;
        f.intangibleSprite = Sprite("IntangibleIcon", t, -1.6f, 0, "intangible").gameObject;
        f.lifeLeechSprite = Sprite("LifeLeechIcon", t, 1.6f, 0, "lifeLeech").gameObject;
        return f;
    }
}
