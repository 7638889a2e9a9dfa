using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.UI;

public class CmpContinent : MonoBehaviour
{
    public new string name;
    public int bonus;
    public CmpCountry[] countries;
    public int index;
    public bool labelIsRightAligned = true;
    public Vector3 labelPos;

    MeshFilter meshFilterCore;
    MeshFilter meshFilterEdgeA;
    MeshFilter meshFilterEdgeB;

    public UiModule_mapUiContinent_App appContinent;
    public UiModule_mapUiContinent_Cast castContinent;
    bool isFlashing;

    public Player owner;
    public Player prevOwner;

    #region Methods

    public void Init()
    {
        meshFilterCore = gameObject.transform.GetChild(0).GetComponent<MeshFilter>();
        meshFilterEdgeA = gameObject.GetComponent<MeshFilter>();

        if (meshFilterEdgeB == null)
        {
            GameObject go = new GameObject("edgeCast");
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = meshFilterEdgeA.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
            meshFilterEdgeB = go.AddComponent<MeshFilter>();

            Mesh mesh = new Mesh();
            MeshExtentions.AppendMesh(mesh, meshFilterEdgeA.sharedMesh);
            meshFilterEdgeB.sharedMesh = mesh;

            go.transform.SetParent(gameObject.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }

        isShowContinent = false;

        foreach (CmpCountry c in countries)
        {
            c.ResetBleed();
            c.unitsBattleMoveMax = 0;
            c.unitsBattleCountryBase = null;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
        Gizmos.DrawCube(labelPos, Vector3.one * 16);

        ToolsGizmo.Text(labelPos, name, false, Color.white);
    }

    public void OnUpdate()
    {
        if (meshFilterCore == null)
            return;

        MeshExtentions.SetVertexColor(meshFilterCore.sharedMesh, Config.colorsContinent[index]);

        if (UiManager.current.state != Ui.eState.game && UiManager.current.state != Ui.eState.gameEnd)
        {
            SetColorBorder(Config.colorContinentBorderEmpty);
            return;
        }

        if (meshFilterEdgeA == null || meshFilterEdgeB == null)
            return;

        // does this continent have the same owner?
        int ownerCount = 0;

        foreach (CmpCountry c in countries)
        {
            if (c.player == countries[0].player)
                ownerCount++;
        }

        if (ownerCount == countries.Length)
        {
            owner = countries[0].player;
            if (prevOwner == null && owner != null)
            {
                UiManager.game.control.lastClaimedContinent = this;
                StartCoroutine(ClaimContinent(owner.color));

                if (UiChromecast.isConnected && castContinent != null && owner != null)
                {
                    castContinent.AnimateColour(owner.color, owner.idxColor);
                    if (GameManager.game.isFastForward == false)
                        UiChromecast.game.SetupContinentClaimed(name, owner);

                    if (owner.isDevice)
                        Data.audio.sfx_GameContinentClaim.Play();
                }
            }
        }
        else
        {
            owner = null;

            if (prevOwner != null && UiChromecast.isConnected && castContinent != null)
            {
                castContinent.AnimateDefault();
            }
        }

        prevOwner = owner;

        if (!isFlashing && !isShowContinent)
        {
            if (countries[0].player != null && ownerCount == countries.Length)
            {
                MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, Config.colors[countries[0].player.idxColor]);
                MeshExtentions.SetVertexColor(meshFilterEdgeB.sharedMesh, Config.colors[countries[0].player.idxColor]);
            }
            else
            {
                MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, Config.colorContinentBorderEmpty);
                MeshExtentions.SetVertexColor(meshFilterEdgeB.sharedMesh, Config.colorContinentBorderEmpty);
            }
        }
    }

    #endregion

    #region Coroutines

    public IEnumerator ClaimContinent(Color ownerColor)
    {
        isFlashing = true;

        if (Settings.isTutorialGame && GameManager.game.playerDevice.color == ownerColor && !Data.tutorial.tutorial_continentCaptured.HasBeenSeen)
        {
            UiManager.game.control.Clear();
            UiManager.game.tutorial.Show(Data.tutorial.tutorial_continentCaptured);
        }

        Color color = meshFilterEdgeA.sharedMesh.colors[0];
        Color prevColor = color;
        int count = 0;

        while (count < 40)
        {
            Color colorTarget = Color.Lerp(prevColor, Color.white, Time.deltaTime * 6);
            MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, colorTarget);
            MeshExtentions.SetVertexColor(meshFilterEdgeB.sharedMesh, colorTarget);
            prevColor = colorTarget;
            count++;
            if (prevColor == Color.white)
                break;

            yield return 0f;
        }

        count = 0;

        while (count < 50)
        {
            Color colorTarget = Color.Lerp(prevColor, ownerColor, Time.deltaTime * 6);
            MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, colorTarget);
            MeshExtentions.SetVertexColor(meshFilterEdgeB.sharedMesh, colorTarget);
            prevColor = colorTarget;
            count++;
            if (prevColor == ownerColor)
                break;

            yield return 0f;
        }

        isFlashing = false;
    }

    #endregion

    #region Aids

    public bool isShowContinent
    {
        get
        {
            return meshFilterCore.gameObject.activeSelf;
        }
        set
        {
            if (meshFilterCore == null)
            {
                Debug.Log("Error: " + gameObject.name);
                return;
            }

            meshFilterCore.gameObject.SetActive(value);
            meshFilterEdgeA.gameObject.layer = LayerMask.NameToLayer("UI");
            meshFilterCore.gameObject.layer = LayerMask.NameToLayer("UI");
            meshFilterEdgeB.gameObject.layer = LayerMask.NameToLayer("UIC");

            foreach (CmpCountry c in countries)
            {
                c.gameObject.layer = LayerMask.NameToLayer(value ? "UIC" : "Default");

                if (value)
                {
                    c.meshFilterHighlight.gameObject.layer = LayerMask.NameToLayer("UIC");
                }
                else
                {
                    c.meshFilterHighlight.gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }

            if (value)
            {
                MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, Color.Lerp(Config.colorsContinent[index], Color.black, 0.5f));
            }
            else
            {
                MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, Config.colorContinentBorderEmpty);
                OnUpdate();
            }
        }
    }

    void SetColorBorder(Color color)
    {
        MeshExtentions.SetVertexColor(meshFilterEdgeA.sharedMesh, color);
        MeshExtentions.SetVertexColor(meshFilterEdgeB.sharedMesh, color);
    }

    #endregion
}
