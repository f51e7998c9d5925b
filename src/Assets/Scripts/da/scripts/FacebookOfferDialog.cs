/*
 * Shows an offer tied to connecting Facebook. Configure copies the title, offer count, banner and
 * three bullet texts into the labels, wires the connect button and sets the result to CLOSE, so
 * dismissing without connecting reports close. A tap starts HandleConnectPressed, which reports
 * CONNECTED and closes only when the connection is confirmed after authentication; otherwise it
 * restores the button for a retry.
 */
using UnityEngine;
using System.Collections;

public class FacebookOfferDialog : BaseDialog<FacebookOfferDialogData, FacebookOfferDialog.Response>
{
    public enum Response
    {
        CONNECTED,
        CLOSE
    }

    private const float X_POS = 160f;

    public GameObject Frame;
    public SpriteText Title;

    public SpriteText HammerIconCount;
    public SpriteText GreenBannerText;
    public SpriteText Bullet1Text;
    public SpriteText Bullet2Text;
    public SpriteText Bullet3Text;

    public UIButton ConnectButton;
    public SpriteText ButtonText;
    public GameObject LoadingEgg;

    private FacebookOfferDialogData _data;

    public override void Configure(FacebookOfferDialogData data)
    {
        _data = data;
        Title.Text = _data.TitleText;
        HammerIconCount.Text = _data.OfferCount.ToString();
        GreenBannerText.Text = _data.GreenBannerText;
        Bullet1Text.Text = _data.Bullet1;
        Bullet2Text.Text = _data.Bullet2;
        Bullet3Text.Text = _data.Bullet3;
        ConnectButton.SetInputDelegate(OnConnectPressed);
        _result = Response.CLOSE;
    }

    public override void AnimateOut()
    {
        OnClick();
    }

    private void OnConnectPressed(ref POINTER_INFO ptr)
    {
        // Only taps count; other pointer events are ignored.
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        StartCoroutine(HandleConnectPressed());
    }

    private IEnumerator HandleConnectPressed()
    {
        if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.OFFLINE)
        {
            // An offline tap only changes the label; the delegate stays wired, so the player can
            // tap again.
            ButtonText.Text = "Not Online";
            yield break;
        }

        // The delegate is removed and the button hidden while authentication runs, so repeated
        // taps cannot start a second attempt.
        ConnectButton.RemoveInputDelegate(OnConnectPressed);
        ConnectButton.gameObject.SetActive(false);
        LoadingEgg.SetActive(true);
        yield return StartCoroutine(DragonAcademyController.Instance.AuthenticateFacebook());
        LoadingEgg.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        // Success is judged by the connection state after the authentication coroutine finishes
        // and a 0.2 second pause.
        if (!ChaosSocial.Instance.IsConnected(ClientSDK.Renrevel.ProviderType.FACEBOOK))
        {
            ConnectButton.gameObject.SetActive(true);
            ButtonText.Text = "Retry";
            ConnectButton.SetInputDelegate(OnConnectPressed);
        }
        else
        {
            _result = Response.CONNECTED;
            AnimateOut();
        }
    }
}

/// <summary>
/// Data class to be passed to the FacebookOfferDialog.
/// </summary>
public class FacebookOfferDialogData
{
    public string TitleText;
    public int OfferCount;
    public string GreenBannerText;
    public string Bullet1, Bullet2, Bullet3;

    public FacebookOfferDialogData(string title, int offerCount, string bannerText, string bullet1, string bullet2, string bullet3)
    {
        TitleText = title;
        OfferCount = offerCount;
        GreenBannerText = bannerText;
        Bullet1 = bullet1;
        Bullet2 = bullet2;
        Bullet3 = bullet3;
    }
}
