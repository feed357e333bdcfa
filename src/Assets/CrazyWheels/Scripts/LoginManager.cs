using UnityEngine;
using System;

using SignIn;

// Вход через Facebook или гостем: сами сервисы входа здесь не поднимаются, их заменяет SignInService (stubs/SignIn).
public class LoginManager : MonoBehaviour
{
    public void CallFBInit(Action<bool> _Callback, bool _SavedFacebookLogged)
    {
        SignInService.FacebookLogIn(_SavedFacebookLogged, _Callback);
    }

    public void GuestAutorization(Action<bool> _Callback)
    {
        SignInService.GuestLogIn(_Callback);
    }
}
