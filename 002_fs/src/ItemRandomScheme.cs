/*
 * Implements two levels of random loot selection. ItemRandomScheme is a list of (element, chance)
 * pairs and collects the ItemData produced by the elements it picks. ItemRandomSchemeSelector
 * picks schemes from its list using each scheme's own probability. Both use the same
 * RandomSelectType modes: One picks one entry, All tries every entry, and Count draws a number of
 * distinct entries. A chance of 1 or more passes without a roll.
 */
using UnityEngine;
using System.Collections.Generic;

namespace fs
{

// selector inside scheme
public sealed class ItemRandomScheme : List<Pair<ItemRandomElement, float>>
{
    public ItemRandomScheme(int id, Value parameters)
    {
        m_pId = id;
        m_pName = (string)parameters["name"];
        // Used only by ItemRandomSchemeSelector; GetRandom on the scheme itself ignores it.
        m_pProbability = parameters.GetValue<float>("probability", 1);

        m_pType = (RandomSelectType)parameters["type"].ToInt();
        m_pRandomCount = parameters.GetValue<int>("count", 1);

        // load random elements
        var elements = parameters["items"].ToList();

        // Each entry is a list of element id and chance; ids that InfoManager cannot resolve are
        // dropped silently.
        foreach (ValueList data in elements)
        {
            // id and probability
            var e = InfoManager.GetItemRandomElement((int)data[0]);
            if (e != null)
            {
                Add(new Pair<ItemRandomElement, float>(e, (float)data[1]));
            }
        }
    }

    // returns false if this selector is not valid
    public bool GetRandom(out List<ItemData> items)
    {
        // The out list is created before any check, so callers never receive null even when false
        // is returned.
        items = new List<ItemData>();

        if (Count == 0)
            return false;

        List<ItemData> list;
        Pair<ItemRandomElement, float> pair;

        switch (m_pType)
        {
            default:
            // Unknown type values fall through to the One behaviour.
            case RandomSelectType.One:
                {
                    // A single element is chosen uniformly; if its chance roll fails, the scheme
                    // yields nothing with no second pick.
                    pair = this[Random.Range(0, Count)];
                    // Chances of 1 or more skip the roll entirely; lower chances call
                    // Probability.Occurrence once.
                    if (pair.second >= 1 || (pair.second < 1 && Probability.Occurrence(pair.second)))
                    {
                        list = pair.first.Randomize();
                        if (list != null)
                            items.AddRange(list);
                    }
                }
                break;

            // Every element is rolled once against its chance.
            case RandomSelectType.All:
                for (int i = 0; i < Count; ++i)
                {
                    pair = this[i];
                    if (pair.second >= 1 || (pair.second < 1 && Probability.Occurrence(pair.second)))
                    {
                        // Elements that return null, because they hit their caps or have no
                        // quantity list, add nothing while the loop continues.
                        list = pair.first.Randomize();
                        if (list != null)
                            items.AddRange(list);
                    }
                }
                break;

            case RandomSelectType.Count:
                // Draws are made from a copy so that removing picked entries leaves the scheme
                // itself untouched.
                var ex = new List<Pair<ItemRandomElement, float>>();
                ex.AddRange(this);

                // Draws without replacement: a count of 3 over 2 elements makes 2 draws, each
                // passing element being tried once.
                for (int i = Mathf.Min(m_pRandomCount, ex.Count); i > 0; --i)
                {
                    if (ex.IsEmpty())
                        break;

                    var index = Random.Range(0, ex.Count);
                    pair = ex[index];
                    ex.RemoveAt(index);

                    if (pair.second >= 1 || (pair.second < 1 && Probability.Occurrence(pair.second)))
                    {
                        list = pair.first.Randomize();
                        if (list != null)
                            items.AddRange(list);
                    }   
                }
                break;
        }

        // True only if at least one element produced items, not merely if some roll passed.
        return !items.IsEmpty();
    }

    public int id { get { return m_pId; } }
    public string name { get { return m_pName; } }
    public float probability { get { return m_pProbability; } }

    private int m_pId;
    private string m_pName;
    private RandomSelectType m_pType;
    private float m_pProbability;
    private int m_pRandomCount = 1;
}

// selector of schemes
public sealed class ItemRandomSchemeSelector
{
    public ItemRandomSchemeSelector(int id, Value parameters)
    {
        m_pId = id;
        m_pName = (string)parameters["name"];

        m_pType = (RandomSelectType)parameters["type"].ToInt();
        // This reads the "random_count" key, while the scheme reads "count".
        m_pRandomCount = parameters.GetValue<int>("random_count", 1);

        // Scheme ids that InfoManager does not know are skipped, so the list may be shorter than
        // configured.
        var schemes = parameters["schemes"].ToList().ToList<int>();

        for (int i = 0; i < schemes.Count; ++i)
        {
            var scheme = InfoManager.GetItemRandomScheme(schemes[i]);
            if (scheme != null)
                m_pSchemes.Add(scheme);
        }
    }

    public bool GetRandom(out List<ItemRandomScheme> schemes)
    {
        schemes = new List<ItemRandomScheme>();

        if (m_pSchemes.IsEmpty())
            return false;

        ItemRandomScheme scheme;

        switch (m_pType)
        {
            default:
            case RandomSelectType.One:
                scheme = m_pSchemes[Random.Range(0, m_pSchemes.Count)];
                // Chances of 1 or more are accepted without a roll; lower ones call
                // Probability.Occurrence once.
                if (scheme.probability >= 1 || (scheme.probability < 1 && Probability.Occurrence(scheme.probability)))
                {
                    schemes.Add(scheme);
                }
                break;

            // Every scheme is rolled once against its chance.
            case RandomSelectType.All:
                for (int i = 0; i < m_pSchemes.Count; ++i)
                {
                    
                    scheme = m_pSchemes[i];
                    if (scheme.probability >= 1 || (scheme.probability < 1 && Probability.Occurrence(scheme.probability)))
                    {
                        schemes.Add(scheme);
                    }
                }
                break;

            case RandomSelectType.Count:
                var ex = new List<ItemRandomScheme>();
                ex.AddRange(m_pSchemes);

                // Picks min(random_count, schemes) distinct schemes, each then rolled against its
                // probability, so fewer may be returned.
                for (int i = Mathf.Min(m_pRandomCount, ex.Count); i > 0; --i)
                {
                    var index = Random.Range(0, ex.Count);
                    scheme = ex[index];
                    ex.RemoveAt(index);

                    if (scheme.probability >= 1 || (scheme.probability < 1 && Probability.Occurrence(scheme.probability)))
                    {
                        schemes.Add(scheme);
                    }
                }
                break;
        }

        // Returns the chosen schemes only; their items come from calling GetRandom on each of
        // them.
        return !schemes.IsEmpty();
    }

    public int id { get { return m_pId; } }
    public string name { get { return m_pName; } }

    private int m_pId;
    private string m_pName;
    private RandomSelectType m_pType;
    private int m_pRandomCount = 1;

    private List<ItemRandomScheme> m_pSchemes = new List<ItemRandomScheme>();
}

} // namespace fs
