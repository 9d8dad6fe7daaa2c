using UnityEngine;
using FirestormIDSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

public class CardCreateManager : MonoBehaviour
{
    /// <summary>
    /// Project-relative path to the card CSV; it is serialized and can be overridden per instance.
    /// </summary>
    [SerializeField] private string csvFilePath = "Assets/Resources/Cards/CardData.csv";

    /// <summary>
    /// Creates one CardID per CSV row, with new ability assets in its four lists, and registers it
    /// as "Cards/NAME" for Resources.Load and LoadAll. A card already registered is kept, so a
    /// second import adds nothing.
    /// </summary>
    public void ImportCards()
    {
        string path = FindCsvFile();
        if (path == null)
        {
            Debug.LogError("Card CSV not found: " + csvFilePath);
            return;
        }

        string[] lines = File.ReadAllLines(path);
        List<string> header = SplitCsvLine(lines[0]);

        for (int i = 1; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i])) continue;

            // Cells are looked up by their column's header name, so the column order is free.
            List<string> cells = SplitCsvLine(lines[i]);
            Dictionary<string, string> row = new Dictionary<string, string>();
            for (int c = 0; c < header.Count && c < cells.Count; c++)
            {
                row[header[c]] = cells[c].Trim();
            }

            if (Resources.Load<CardID>("Cards/" + row["name"]) != null) continue;

            CardID card = ScriptableObject.CreateInstance<CardID>();
            card.name = row["name"];
            card.visualName = row["visualName"];
            card.type = Enum.Parse<CardType>(row["type"]);
            card.rarity = Enum.Parse<CardRarity>(row["rarity"]);
            card.playCost = new CurrencyAmount(Enum.Parse<CurrencyName>(row["costCurrency"]), int.Parse(row["cost"]));
            card.attack = float.Parse(row["attack"], CultureInfo.InvariantCulture);
            card.health = float.Parse(row["health"], CultureInfo.InvariantCulture);
            card.use = int.Parse(row["use"]);
            card.duration = int.Parse(row["duration"]);
            card.effect = row["effect"];
            // The art is a blank placeholder named after its card.
            card.mainImage = new Sprite { name = card.name };
            foreach (string guardianClass in SplitList(row["guardianClasses"]))
            {
                card.guardianClasses.Add(Enum.Parse<GuardianClass>(guardianClass));
            }
            // Every list is created even when empty, since placement reads passiveAbilities without
            // a null check.
            card.specialAbilities = CreateAbilities(card.name, row["specialAbilities"]);
            card.passiveAbilities = CreateAbilities(card.name, row["passiveAbilities"]);
            card.activeAbilities = CreateAbilities(card.name, row["activeAbilities"]);
            card.equipmentAbilities = CreateAbilities(card.name, row["equipmentAbilities"]);

            Resources.Register("Cards/" + card.name, card);
        }

        Debug.Log($"Imported cards from {path}.");
    }

    /// <summary>
    /// The path is tried from the working directory, then from each folder above the app's own, so
    /// a build started from its bin folder finds the repository's file too.
    /// </summary>
    private string FindCsvFile()
    {
        if (File.Exists(csvFilePath)) return csvFilePath;

        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, csvFilePath);
            if (File.Exists(path)) return path;
        }
        return null;
    }

    /// <summary>
    /// A cell lists abilities split by '|', each written Class(field=value;field=value). A field the
    /// cell leaves out keeps the value the class gives it.
    /// </summary>
    private List<CardAbilityBase> CreateAbilities(string cardName, string cell)
    {
        List<CardAbilityBase> abilities = new List<CardAbilityBase>();

        foreach (string entry in SplitList(cell))
        {
            int open = entry.IndexOf('(');
            string className = open < 0 ? entry : entry.Substring(0, open).Trim();
            Type abilityType = typeof(CardAbilityBase).Assembly.GetType(className);
            if (abilityType == null || !abilityType.IsSubclassOf(typeof(CardAbilityBase)) || abilityType.IsAbstract)
            {
                Debug.LogError($"Card {cardName}: no ability class {className}.");
                continue;
            }

            CardAbilityBase ability = (CardAbilityBase)ScriptableObject.CreateInstance(abilityType);
            ability.name = cardName + "_" + className;

            if (open >= 0)
            {
                // The values are set after OnEnable has run, so the row's values win over the class's.
                string body = entry.Substring(open + 1, entry.LastIndexOf(')') - open - 1);
                foreach (string pair in body.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    int equals = pair.IndexOf('=');
                    FieldInfo field = equals < 0 ? null : abilityType.GetField(pair.Substring(0, equals).Trim());
                    if (field == null)
                    {
                        Debug.LogError($"Card {cardName}: {className} has no public field for \"{pair}\".");
                        continue;
                    }
                    field.SetValue(ability, ParseValue(field.FieldType, pair.Substring(equals + 1).Trim()));
                }
            }

            abilities.Add(ability);
        }
        return abilities;
    }

    private static object ParseValue(Type type, string text)
    {
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(string)) return text;
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static string[] SplitList(string cell)
    {
        return cell.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// Splits one CSV line. A cell in double quotes may hold commas, and "" inside it stands for a
    /// quote.
    /// </summary>
    private static List<string> SplitCsvLine(string line)
    {
        List<string> cells = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (quoted)
            {
                if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (ch == '"')
                {
                    quoted = false;
                }
                else
                {
                    cell.Append(ch);
                }
            }
            else if (ch == '"')
            {
                quoted = true;
            }
            else if (ch == ',')
            {
                cells.Add(cell.ToString());
                cell.Clear();
            }
            else
            {
                cell.Append(ch);
            }
        }
        cells.Add(cell.ToString());
        return cells;
    }
}
