// `LevelEvaluation`: the results screen with its texts, a coin panel per player and the
// background and master text for each player count.
using UnityEngine;
using UnityEngine.UI;

public static class ResultsScene
{
    public static void Build()
    {
        GameObject canvas = global::Build.Obj("EndCanvas");
        global::Build.Add<Canvas>(canvas);
        int max = GlobalGameLogic.maxPlayers;
        var panels = new CoinInfoUI[max];
        var backgrounds = new Sprite[max];
        var masterTexts = new Text[max];
        for (int i = 0; i < max; i++)
        {
            panels[i] = global::Build.Child<CoinInfoUI>(canvas.transform, "CoinInfo" + i);
            backgrounds[i] = new Sprite { name = "InfoBG" + (i + 1) };
            masterTexts[i] = global::Build.Child<Text>(canvas.transform, "MasterText" + (i + 1), default, t => t.enabled = false);
        }
        global::Build.Add<EndController>(canvas, e =>
        {
            e.coinInfoUIs = panels;
            e.infoBGsPerPlayerCount = backgrounds;
            e.masterUIsPerPlayerCount = masterTexts;
        });
    }
}
