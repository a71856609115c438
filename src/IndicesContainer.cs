/*
 * Shows one line's clues, given as space-separated numbers, as a row or column of Indice objects,
 * and greys each clue once the player's cells show it is met. CreateIndicesWithString builds and
 * lays out the clues. CheckIndiceToGrey reads the line's cell string, finds the range of starts
 * each clue can take, and greys the clues whose filled runs no other clue can cover.
 * CheckAutoCross runs after every check and fires artifact and tutorial effects once each time the
 * line becomes complete. Grey and highlight state is read back from the exact text colors, so
 * GreyOutIndice, HoverIndices and IsIndiceGreyOutWithIndex depend on exact color matches.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EasyTextEffects;
using PrimeTween;
using System;

public class IndicesContainer : MonoBehaviour
{
    [SerializeField] private float baseIndicePartWidth = 40, basePadding = 12;
    [SerializeField] private Color baseColor = Color.white, baseColor2 = Color.white, greyColor = Color.grey, highlightColor = Color.yellow;

    /// <summary>
    /// Kept in clue-string order, which CheckIndiceToGrey matches against runs in cell-string
    /// order.
    /// </summary>
    [SerializeField] private List<Indice> indicesList;
    [SerializeField] private GameObject indicePartPrefab;

    /// <summary>
    /// Row or column number, passed to the auto-cross and tutorial checks.
    /// </summary>
    private int indexPos;
    private ArtifactManager artifactManager;
    private TableauUIManager tableauUIManager;
    private TimeDock timeDock;
    private Main main;
    private TutorialManager tutorialManager;

    /// <summary>
    /// Latch so completion effects fire once per completion. It is cleared when the line stops
    /// passing.
    /// </summary>
    private bool lineCompleted;
    /// <summary>
    /// When true, '1' and '2' swap roles in the cell string, and completion is checked against the
    /// solution instead of the clues.
    /// </summary>
    private bool areIndicesInverted;
    private bool isJesterized;

    [Header("Artifact SO")]
    [SerializeField] private ArtifactSO ASO_CrossSword;
    [SerializeField] private ArtifactSO ASO_IceGreatsword;

    private void Start()
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        tableauUIManager = FindFirstObjectByType<TableauUIManager>();
        timeDock = FindFirstObjectByType<TimeDock>();
        main = FindFirstObjectByType<Main>();
        tutorialManager = FindFirstObjectByType<TutorialManager>();
    }

    /// <summary>
    /// Even-indexed lines overwrite baseColor with baseColor2, so neighbouring lines alternate
    /// colors. A clue of "0" starts grey.
    /// </summary>
    public void CreateIndicesWithString(string indiceString, int index, Vector2Int puzzleSize, bool areIndicesInverted)
    {
        this.areIndicesInverted = areIndicesInverted;

        indexPos = index;

        if(index % 2 == 0)
        {
            baseColor = baseColor2;
        }

        string[] indices = indiceString.Split(' ');

        foreach (string indice in indices)
        {
            GameObject go = Instantiate(indicePartPrefab, Vector3.zero, Quaternion.identity, transform);
            Indice newIndice = go.GetComponent<Indice>();
            TextMeshProUGUI tmpText = newIndice.GetTextMeshProUGUI();

            indicesList.Add(newIndice);
            tmpText.text = indice;
            if(indice == "0")
            {
                GreyOutIndice(indicesList.Count - 1, true);
            }
            else
            {
                GreyOutIndice(indicesList.Count - 1, false);
            }
        }

        // The list is reversed for layout, so the last clue sits at offset 0 and earlier clues
        // step left in a row or up in a column. It is reversed back at the end so indices follow
        // the clue string again.
        indicesList.Reverse();

        RectTransform rectTransform = GetComponent<RectTransform>();

        // Clue cells are square and no larger than baseIndicePartWidth or the container's shorter
        // side. A puzzle with either dimension of 20 or more shrinks them to width/2; 15 or more
        // shrinks them to width/1.5. Both cases also overwrite basePadding for good.
        float anchorSize = Mathf.Min(baseIndicePartWidth, Mathf.Min(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y));
        float newXSize = -1;

        if (puzzleSize.x >= 20 || puzzleSize.y >= 20)
        {
            newXSize = baseIndicePartWidth / 2;
            basePadding = 2;
        }
        else if (puzzleSize.x >= 15 || puzzleSize.y >= 15)
        {
            newXSize = baseIndicePartWidth / 1.5f;
            basePadding = 1;
        }

        if(newXSize != -1)
        {
            anchorSize = Mathf.Min(anchorSize, newXSize);
        }

        // If the clues fit along the container's longer side they keep full size; otherwise every
        // offset and size is scaled down together. Example: 4 clues of 40 with padding 12 span 160
        // + 36 = 196, so a longer side of 150 scales everything by 150/196, about 0.77.
        float totalLength = (indicesList.Count * anchorSize) + (indicesList.Count - 1) * basePadding;

        bool isRow = IsRow();

        for (int i = 0; i < indicesList.Count; i++)
        {
            RectTransform indiceTransform = indicesList[i].GetComponent<RectTransform>();

            if (totalLength <= Mathf.Max(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y))
            {
                if (isRow)
                {
                    indiceTransform.anchoredPosition = new Vector2(-i * (anchorSize + basePadding), 0);
                }
                else
                {
                    indiceTransform.anchoredPosition = new Vector2(0, i * (anchorSize + basePadding));
                }

                indiceTransform.sizeDelta = new Vector2(anchorSize, anchorSize);
            }
            else
            {
                float scale = Mathf.Max(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y) / totalLength;

                if (isRow)
                {
                    indiceTransform.anchoredPosition = new Vector2(-i * (anchorSize + basePadding) * scale, 0);
                }
                else
                {
                    indiceTransform.anchoredPosition = new Vector2(0, i * (anchorSize + basePadding) * scale);
                }

                indiceTransform.sizeDelta = new Vector2(anchorSize * scale, anchorSize * scale);
            }

            // Each hide overlay is sized to match its clue.
            indicesList[i].SetHideDeltaSize(indiceTransform.sizeDelta);
        }
        indicesList.Reverse();
    }

    public void JesterizeIndices(bool active)
    {
        // Stored first because GreyOutIndice and HoverIndices read it while jesterized.
        isJesterized = active;

        for (int i = 0; i < indicesList.Count; i++)
        {
            TextEffect textEffect = indicesList[i].GetComponent<TextEffect>();
            if (active == true)
            {
                JesterEffect(i);
            }
            else
            {
                textEffect.StopManualEffects();
            }
        }
    }

    public void ShadowizeIndices()
    {
        for (int i = 0; i < indicesList.Count; i++)
        {
            // Each clue has about a 30% chance to be hidden. Clues already hidden stay hidden, and
            // none are revealed here.
            if (UnityEngine.Random.value <= 0.3f)
            {
                indicesList[i].HideIndice(true);
            }
        }
    }

    public void HideAllIndices(bool state)
    {
        for (int i = 0; i < indicesList.Count; i++)
        {
            indicesList[i].HideIndice(state);
        }
    }

    /// <summary>
    /// Returns early if the "Indices_Jester" manual effect has already started, so repeated calls
    /// do not restart it. Otherwise the text is set to baseColor before the effect starts.
    /// </summary>
    void JesterEffect(int index)
    {
        TextEffect textEffect = indicesList[index].GetComponent<TextEffect>();

        var statuses = textEffect.QueryEffectStatuses(TextEffectType.Global, TextEffectEntry.TriggerWhen.Manual);

        for (int i = 0; i < statuses.Count; i++)
        {
            TextEffectStatus status = statuses[i];
            if (status.Tag == "Indices_Jester" && status.Started == true)
            {
                return;
            }
        }

        indicesList[index].GetTextMeshProUGUI().color = baseColor;
        textEffect.StartManualEffect("Indices_Jester");
    }

    public void CheckIndiceToGrey(string currentString, string solutionString)
    {
        // X marks cells that count into runs, and O marks cells no clue may cover; '0' is an open
        // cell. Inversion swaps which of '1' and '2' plays each role.
        char blockXChar = areIndicesInverted ? '2' : '1';
        char blockOChar = areIndicesInverted ? '1' : '2';
        //Creation de la liste d'indices
        List<int> indicesIntList = new List<int>();

        for (int i = 0; i < indicesList.Count; i++)
        {
            // Clue values are parsed back from the text, so the text must stay a plain integer.
            indicesIntList.Add(int.Parse(indicesList[i].GetTextMeshProUGUI().text));
        }

        //Creation de la liste des X en sequence dans la ligne
        List<Vector2Int> xInSequenceList = new List<Vector2Int>();

        // Each run is stored as (start index, length). Example with X = '1': "0110111" gives (1,2)
        // and (4,3), so clues 2 3 match in order and all grey at once.
        Vector2Int xSequence = Vector2Int.zero;
        for (int i = 0; i < currentString.Length; i++)
        {
            if (currentString[i] == blockXChar)
            {
                if (xSequence.y == 0)//Premier X
                {
                    xSequence = new Vector2Int(i, 1);
                }
                else
                {
                    xSequence = new Vector2Int(xSequence.x, xSequence.y + 1); // On augmente le nombre de X
                }
            }
            else
            {
                if (xSequence.y > 0)//Premier nonX
                {
                    xInSequenceList.Add(xSequence);
                    xSequence = Vector2Int.zero;
                }
            }
        }

        if (xSequence.y > 0)//Si la ligne fini par une sequence de X
        {
            xInSequenceList.Add(xSequence);
        }

        // Fast path: the runs match the clues exactly in count and order.
        if (xInSequenceList.Count == indicesIntList.Count)
        {
            bool checkResult = true;
            for (int i = 0; i < xInSequenceList.Count; i++) //Check si la ligne est juste
            {
                if (xInSequenceList[i].y != indicesIntList[i])
                {
                    checkResult = false;
                    break;
                }
            }

            if (checkResult)
            {
                GreyOutAll();
                CheckAutoCross(currentString, solutionString);
                return;
            }
        }

        // One entry per clue: (earliest start, latest start).
        List<Vector2Int> possibleIndicePositions = new List<Vector2Int>();

        //Pour chaque indices trouver les position de depart ou il pourrait etre
        for (int i = 0; i < indicesIntList.Count; i++)
        {
            // Earliest start: the earlier clues are packed from the left, each on the first
            // stretch of '0' cells long enough for it, or on the next X run, followed by one gap
            // cell. Any other cell resets the stretch.
            int startPos = 0;

            //On calcul le deplacement vers la droite le plus petit
            for (int ii = 0; ii < i; ii++)
            {
                int xCount = 0;

                for (int iii = startPos; iii < currentString.Length; iii++)
                {
                    if (currentString[iii] == '0')
                    {
                        xCount++;

                        if (xCount == indicesIntList[ii])
                        {
                            startPos = iii + 2;
                            break;
                        }
                    }
                    else if (currentString[iii] == blockXChar)
                    {
                        // If the X at iii starts a run, the earlier clue is taken to be that run,
                        // and the next start jumps past the run and a gap. Otherwise startPos
                        // stays where it was.
                        foreach (Vector2Int xInSequence in xInSequenceList)
                        {
                            if (xInSequence.x == iii)
                            {
                                startPos = iii + xInSequence.y + 1;
                                break;
                            }
                        }

                        break;
                    }
                    else
                    {
                        xCount = 0;
                    }
                }
            }

            int possibleIndicePos = startPos;

            // Latest start: the later clues are packed the same way from the right to find this
            // clue's latest end, and the clue length minus one is taken off it.
            startPos = currentString.Length - 1;

            //On calcul le deplacement vers la gauche le plus petit
            for (int ii = indicesIntList.Count - 1; ii > i; ii--)
            {
                int xCount = 0;
                for (int iii = startPos; iii >= 0; iii--)
                {
                    if (currentString[iii] == '0')
                    {
                        xCount++;

                        if (xCount == indicesIntList[ii])
                        {
                            startPos = iii - 2;
                            break;
                        }
                    }
                    else if (currentString[iii] == blockXChar)
                    {
                        foreach (Vector2Int xInSequence in xInSequenceList)
                        {
                            if (xInSequence.x + xInSequence.y - 1 == iii)
                            {
                                startPos = iii - xInSequence.y - 1;
                                break;
                            }
                        }

                        break;
                    }
                    else
                    {
                        xCount = 0;
                    }
                }
            }

            // Example with 7 open cells and clues 2 3: clue 3 packed into cells 4..6 leaves clue 2
            // a latest end of 2, so clue 2 gets starts 0..1 and clue 3 gets 3..4.
            possibleIndicePositions.Add(new Vector2Int(possibleIndicePos, startPos - indicesIntList[i] + 1));
        }

        // A start is kept only if none of the clue's cells from there holds an O.
        List<PossiblePositionsList> possiblePositions = new List<PossiblePositionsList>();

        for (int i = 0; i < possibleIndicePositions.Count; i++)
        {
            possiblePositions.Add(new PossiblePositionsList());
            for (int ii = possibleIndicePositions[i].x; ii <= possibleIndicePositions[i].y; ii++)
            {
                bool possible = true;

                for (int iii = 0; iii < indicesIntList[i]; iii++)
                {
                    if (currentString[ii + iii] == blockOChar)
                    {
                        possible = false;
                        break;
                    }
                }

                if (possible)
                {
                    possiblePositions[i].positionsIndex.Add(ii);
                }
            }
        }

        // For each clue, lists the runs (as indices into xInSequenceList) whose length equals the
        // clue and whose start lies in the clue's start range, that is, the runs this clue might
        // be.
        List<PossiblePositionsList> forbiddenPosition = new List<PossiblePositionsList>();

        for (int i = 0; i < indicesIntList.Count; i++)
        {
            forbiddenPosition.Add(new PossiblePositionsList());
            for (int ii = 0; ii < xInSequenceList.Count; ii++)
            {
                if (indicesIntList[i] == xInSequenceList[ii].y)
                {
                    if (possibleIndicePositions[i].x <= xInSequenceList[ii].x)
                    {
                        if (possibleIndicePositions[i].y >= xInSequenceList[ii].x)
                        {
                            forbiddenPosition[i].positionsIndex.Add(ii);
                        }
                    }
                }
            }
        }

        // Repeats until a pass resolves nothing. A clue is resolved when one of its candidate runs
        // cannot be covered by any other clue. Resolving clears its possible starts, which can
        // free other clues on the next pass. Resolved clues are skipped later and stay grey.
        bool loopAgain = true;
        List<int> indicesListIndex = new List<int>();

        while (loopAgain)
        {
            loopAgain = false;
            for (int i = 0; i < forbiddenPosition.Count; i++)
            {
                if (indicesListIndex.Contains(i) == true)
                {
                    continue;
                }

                bool idFound = false;

                foreach (int forbiddenPositionIndex in forbiddenPosition[i].positionsIndex)
                {
                    bool isIdFounded = true;

                    for (int ii = 0; ii < indicesIntList.Count && isIdFounded == true; ii++)
                    {
                        if (ii != i)
                        {
                            // Clue ii covers the run if it starts anywhere from run start minus
                            // this length difference up to the run start. A negative difference
                            // means ii is too short to cover the run.
                            int start = indicesIntList[ii] - xInSequenceList[forbiddenPositionIndex].y;

                            if (start >= 0)
                            {
                                for (int iii = 0; iii <= start; iii++)
                                {
                                    if (possiblePositions[ii].positionsIndex.Contains(xInSequenceList[forbiddenPositionIndex].x - iii))
                                    {
                                        isIdFounded = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (isIdFounded == true)
                    {
                        GreyOutIndice(i);
                        possiblePositions[i].positionsIndex.Clear();
                        forbiddenPosition[i].positionsIndex.Clear();
                        indicesListIndex.Add(i);
                        loopAgain = true;
                        idFound = true;
                        break;
                    }
                }

                // Zero clues are always greyed, even when no run resolves them.
                if (indicesIntList[i] == 0)
                {
                    GreyOutIndice(i);
                    idFound = true;
                }

                // Unresolved clues are un-greyed, so a cell change that breaks an earlier match
                // restores the clue.
                if (idFound == false)
                {
                    GreyOutIndice(i, false);
                }
            }
        }
        CheckAutoCross(currentString, solutionString);
    }

    /// <summary>
    /// Not inverted: the line passes when every clue is grey or the first clue is "0". Inverted: it
    /// passes when every '1' in the solution is also '1' in the current cells, whatever the other
    /// cells hold.
    /// </summary>
    void CheckAutoCross(string currentString, string solutionString)
    {
        bool pass = false;
        if(!areIndicesInverted)
        {
            pass = IsItAllGreyOut() || indicesList[0].GetTextMeshProUGUI().text == "0";
        }
        else
        {
            pass = true;
            for(int i = 0; i < solutionString.Length; i++)
            {
                if(solutionString[i] == '1' && currentString[i] != '1')
                {
                    pass = false;
                    break;
                }
            }
        }

        if (pass == true)
        {
            // Effects fire only on the change from not passing to passing. The cross sword
            // auto-crosses this row or column, the ice greatsword passes minus its value to
            // AddTimeMultiplicatorModif with 5f, and some tutorial steps advance when they expect
            // this line.
            if (lineCompleted == false)
            {
                Artifact crossSword = artifactManager.GetArtifactWithSO(ASO_CrossSword);
                Artifact iceGreatsword = artifactManager.GetArtifactWithSO(ASO_IceGreatsword);

                lineCompleted = true;

                if (IsRow())
                {
                    if (crossSword != null)
                    {
                        crossSword.UseVFXEffect();
                        tableauUIManager.AutoCrossRow(indexPos);
                    }

                    if (main.GetTutorialBool() && tutorialManager.GetTutorialStepIndex() == 8 && indexPos == 3)
                    {
                        tutorialManager.LoadTutorialStep();
                    }
                }
                else
                {
                    if (crossSword != null)
                    {
                        crossSword.UseVFXEffect();
                        tableauUIManager.AutoCrossColumn(indexPos);
                    }

                    if (main.GetTutorialBool())
                    {
                        if(tutorialManager.GetTutorialStepIndex() == 3 && indexPos == 3)
                        {
                            tutorialManager.LoadTutorialStep();
                        }
                        else if(tutorialManager.GetTutorialStepIndex() == 7 && indexPos == 4)
                        {
                            tutorialManager.LoadTutorialStep();
                        }
                    }
                }

                if (iceGreatsword != null)
                {
                    iceGreatsword.UseVFXEffect();
                    float slowdown = iceGreatsword.GetFloatValue(false);
                    timeDock.AddTimeMultiplicatorModif(-slowdown, 5f);
                }
            }
            else if(IsRow() && currentString == "22212" && tutorialManager.GetTutorialStepIndex() == 5 && indexPos == 4)
            {
                tutorialManager.LoadTutorialStep();
            }
        }
        else
        {
            lineCompleted = false;
        }
    }

    bool IsItAllGreyOut()
    {
        bool pass = true;
        for (int i = 0; i < indicesList.Count; i++)
        {
            if (!IsIndiceGreyOutWithIndex(i))
            {
                pass = false;
                break;
            }
        }

        return pass;
    }
    
    /// <summary>
    /// Orientation comes from the container's shape: wider than tall means a row.
    /// </summary>
    bool IsRow()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();

        return rectTransform.sizeDelta.x > rectTransform.sizeDelta.y;
    }

    public void GreyOutAll(bool greyOut = true)
    {
        for (int i = 0; i < indicesList.Count; i++)
        {
            GreyOutIndice(i, greyOut);
        }
    }

    /// <summary>
    /// Reads whether the clue was highlighted before recoloring it. If so, HoverIndices(true)
    /// reapplies the highlight, which touches every clue in the container, not only this one. While
    /// jesterized, greying stops the clue's manual effects and un-greying restarts the jester
    /// effect.
    /// </summary>
    void GreyOutIndice(int index, bool greyOut = true)
    {
        TextMeshProUGUI tmpText = indicesList[index].GetTextMeshProUGUI();

        bool wasHovered = false;

        if (tmpText.color == (baseColor * highlightColor) || tmpText.color == (greyColor * highlightColor))
        {
            wasHovered = true;
        }

        if(isJesterized)
        {
            if (greyOut)
            {
                indicesList[index].GetTextEffect().StopManualEffects();
            }
            else
            {
                JesterEffect(index);
            }
        }

        tmpText.color = greyOut ? greyColor : baseColor;

        if (wasHovered)
        {
            HoverIndices(true);
        }
    }

    /// <summary>
    /// Treats a clue as grey whether or not it is highlighted.
    /// </summary>
    bool IsIndiceGreyOutWithIndex(int index)
    {
        return indicesList[index].GetTextMeshProUGUI().color == (greyColor * highlightColor) ||
        indicesList[index].GetTextMeshProUGUI().color == greyColor;
    }

    /// <summary>
    /// Highlighting multiplies only plain base or grey colors, so calling it twice does not
    /// compound. Un-highlighting maps the exact products back. Nothing changes while jesterized.
    /// </summary>
    public void HoverIndices(bool show)
    {
        if(isJesterized)
        {
            return;
        }

        foreach (Indice indice in indicesList)
        {
            TextMeshProUGUI tmpText = indice.GetTextMeshProUGUI();
            Color color = tmpText.color;
            if (show == true)
            {
                if (tmpText.color == baseColor || tmpText.color == greyColor)
                {
                    color *= highlightColor;
                }
            }
            else
            {
                if (tmpText.color == (baseColor * highlightColor))
                {
                    color = baseColor;
                }
                else if (tmpText.color == (greyColor * highlightColor))
                {
                    color = greyColor;
                }
            }
            tmpText.color = color;
        }
    }

    /// <summary>
    /// Plain list wrapper, used both for a clue's possible start positions and for its candidate
    /// run indices.
    /// </summary>
    class PossiblePositionsList
    {
        public List<int> positionsIndex = new List<int>();
    }
}
