/*
 * Pools of animated arrow meshes drawn between countries. Each arrow clones the template and owns
 * its own material copy, so fades and scrolling texture offsets stay per arrow; isActive fades
 * that material in or out over half a second and deactivates the object once a fade-out completes.
 * The extension methods map a list of country pairs onto a fixed pool: pair i drives arrow i,
 * leftover arrows are hidden and pairs beyond the pool size are dropped. Fortify paths come from
 * AIPathFinding and are split into consecutive pairs.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class GameMapArrow
{
    float _arrowLength;
    float _scaleArchUp;
    bool _isActive;
    GameObject _container;
    Material _material;
    Tweener _fadeTween;

    public GameMapArrow(GameObject goTemplate, Material material, float scaleArchUp)
    {
        _scaleArchUp = scaleArchUp;
        _material = new Material(material);
        _container = Object.Instantiate(goTemplate);
        _container.GetComponent<MeshRenderer>().sharedMaterial = _material;
        _container.transform.SetParent(null);
        _container.SetActive(false);

        // Arrows start fully transparent, so the first activation fades in from zero.
        _material.color = new Color(1, 1, 1, 0);
        _arrowLength = 10;
    }

    public bool isActive
    {
        get { return _isActive; }
        set
        {
            if (value == isActive)
                return;
            _isActive = value;
            if (value)
                _container.SetActive(true);
            // Any running fade is killed first, so its completion callback can't deactivate a
            // container that has since been switched back on.
            if (_fadeTween != null)
            {
                _fadeTween.Kill();
                _fadeTween = null;
            }
            _fadeTween = _material.DOFade(value ? 1 : 0, 0.5f).OnComplete(delegate
            {
                if (!value)
                    _container.SetActive(false);
            });
        }
    }

    public static GameMapArrow[] Create(GameObject goTemplate, float scaleArchUp, int count)
    {
        Material material = goTemplate.GetComponent<MeshRenderer>().sharedMaterial;
        GameMapArrow[] result = new GameMapArrow[count];
        for (int i = 0; i < count; i++)
        {
            result[i] = new GameMapArrow(goTemplate, material, scaleArchUp);
        }
        // The template itself is hidden once all clones exist.
        goTemplate.SetActive(false);
        return result;
    }

    public void SetAB(Vector3 A, Vector3 B, float capSize = 16)
    {
        // Gives the heading from A to B in the XZ plane in degrees, with z negated before Atan2.
        float angleAB = Mathf.Atan2(-(B - A).z, (B - A).x) * Mathf.Rad2Deg;
        // The length is the distance minus two caps, but never less than one cap: with cap 16,
        // points 100 apart give 68 and points 20 apart give 16.
        _arrowLength = Mathf.Max(capSize, Vector3.Distance(A, B) - capSize * 2);
        Vector3 midPoint = A + (B - A) / 2;
        midPoint.y = 22.9f;
        _container.transform.position = midPoint;
        _container.transform.eulerAngles = new Vector3(-90, angleAB, 0);
        // The x scale is the length divided by 20, so a length of 68 gives 3.4.
        _container.transform.localScale = new Vector3(_arrowLength / 10 / 2, 1.15156f, _scaleArchUp);
    }

    public void Update()
    {
        // The texture repeats length/100 times (68 gives 0.68), and the offset scrolls from 0
        // towards -1 and wraps every 2 seconds.
        float textureScaleX = _arrowLength / 100;
        float textureOffsetX = -Time.time % 2 / 2;
        _material.SetTextureScale("_MainTex", Vector2.right * textureScaleX + Vector2.up);
        _material.SetTextureOffset("_MainTex", Vector2.right * textureOffsetX);
    }
}

public static class GameMapArrowExtension
{
    /// <summary>
    /// Only active arrows scroll; isActive turns false right away, so arrows that are fading out
    /// stop scrolling.
    /// </summary>
    public static void Update(this GameMapArrow[] arrows)
    {
        for (int i = 0; i < arrows.Length; i++)
        {
            if (arrows[i].isActive)
                arrows[i].Update();
        }
    }

    public static void SetupArrowsHide(this GameMapArrow[] arrows)
    {
        foreach (var arrow in arrows)
        {
            arrow.isActive = false;
        }
    }

    public static void SetupArrows(this GameMapArrow[] arrows, Country countryA, Country countryB)
    {
        Country[][] pairs = new Country[][] { new Country[] { countryA, countryB } };
        arrows.SetupArrows(pairs);
    }

    /// <summary>
    /// Draws one arrow from the country to each neighbour owned by another player.
    /// </summary>
    public static void SetupArrows(this GameMapArrow[] arrows, Country country)
    {
        List<int> sendPathId = new List<int>();
        for (int i = 0; i < country.links.Count; i++)
        {
            if (country.links[i].player != country.player)
            {
                sendPathId.Add(i);
            }
        }
        Country[][] pairs = new Country[sendPathId.Count][];
        for (int i = 0; i < sendPathId.Count; i++)
        {
            pairs[i] = new Country[] { country, country.links[sendPathId[i]] };
        }
        arrows.SetupArrows(pairs);
    }

    public static void SetupArrows(this GameMapArrow[] arrows, Country[][] pairs)
    {
        arrows.SetupArrows(16, pairs, false);
    }

    public static void SetupArrows(this GameMapArrow[] arrows, float capSize, Country[][] pairs, bool isFortify)
    {
        if (isFortify)
        {
            List<Country[]> pathsCut = new List<Country[]>();
            for (int i = 0; i < pairs.Length; i++)
            {
                Country a = pairs[i][0];
                Country b = pairs[i][1];
                // When both ends have a mirror country, the step is split into two arrows: from a
                // to the mirror of a's last link, and from the mirror of b's last link to b.
                if (a.mirrorCountry != null && b.mirrorCountry != null)
                {
                    Debug.Log("CUT: " + a.name + ":" + b.name + "\t" + (a.mirrorCountry != null) + ":" + (b.mirrorCountry != null));
                    pathsCut.Add(new Country[] { a, a.links[a.links.Count - 1].mirrorCountry });
                    pathsCut.Add(new Country[] { b.links[b.links.Count - 1].mirrorCountry, b });
                }
                else
                {
                    pathsCut.Add(pairs[i]);
                }
            }
            pairs = pathsCut.ToArray();
        }
        for (int i = 0; i < arrows.Length; i++)
        {
            if (i < pairs.Length)
            {
                Vector3 posA, posB;
                // Fortify arrows use the country transforms' positions, while all others use the
                // stored country position.
                if (isFortify)
                {
                    posA = pairs[i][0].transform.position;
                    posB = pairs[i][1].transform.position;
                }
                else
                {
                    posA = pairs[i][0].position;
                    posB = pairs[i][1].position;
                }
                // Switching off and then on kills any running fade and starts a fade-in from the
                // current alpha, so an arrow that is already visible is repositioned without
                // vanishing.
                arrows[i].isActive = false;
                arrows[i].isActive = true;
                arrows[i].SetAB(posA, posB, capSize);
            }
            else
            {
                arrows[i].isActive = false;
            }
        }
    }

    public static void SetupArrowsFortify(this GameMapArrow[] arrows, Country A, Country B)
    {
        Country[][] paths = GetFortifyPath(A, B);
        arrows.SetupArrows(12, paths, true);
    }

    public static Country[][] GetFortifyPath(Country A, Country B)
    {
        AIPath[] paths = AIPathFinding.Search(AIPathFinding.eMode.fortify, A, new Country[] { B });
        if (paths.Length > 0)
        {
            // A path of n steps gives n-1 pairs of consecutive countries, e.g. path A, C, B gives
            // (A, C) and (C, B); with no path the result is empty and every arrow is hidden.
            Country[][] pairs = new Country[paths[0].steps - 1][];
            for (int i = 0; i < pairs.Length; i++)
            {
                pairs[i] = new Country[] { paths[0].path[i], paths[0].path[i + 1] };
            }
            return pairs;
        }
        return new Country[0][];
    }
}
