/*
 * Maps authentication states to page navigation. HandleAuthState navigates for states that need
 * another page, and its return value tells the caller whether the state was handled. The Route
 * methods navigate relative to the app base URI without forcing a reload and without replacing the
 * history entry.
 */
using System;
using Common;
using Zalrorel.Client.LoginClient.Authentication;
using Microsoft.AspNetCore.Components;

namespace LoginService.Services;

public class AuthRouterService : IAuthRouterService
{
    private readonly NavigationManager _navigationManager;
    public AuthRouterService(NavigationManager navigationManager)
    {
        DesignByContract.Requires<ArgumentNullException>(navigationManager != null);
        _navigationManager = navigationManager;
    }

    public bool HandleAuthState(AuthState authState)
    {
        // The value starts as true, so every state except Ok and Started returns true, including
        // unlisted states that fall to default. Ok and Started return false and navigate nowhere.
        var returnValue = true;
        switch (authState)
        {
            case AuthState.Ok:
                returnValue = false;
                break;
            case AuthState.Started:
                returnValue = false;
                break;
            case AuthState.AuthMethodList:
                RouteToMethodList();
                break;
            case AuthState.Success:
                RouteToUser();
                break;
            case AuthState.FedSuccess:
                RouteToFedResumeUrl();
                break;
            case AuthState.Restart:
                RouteToMethodList();
                break;
            case AuthState.Failure:
                RouteToError();
                break;
            case AuthState.ErrorPlugin:
                RouteToMethodList();
                break;
            case AuthState.TransactionFailed:
                Restart();
                break;
            default:
                break;
        }
        return returnValue;
    }

    public void RouteToMethodList()
    {
        // An empty relative path resolves to the base URI, which is the start page.
        _navigationManager.NavigateTo("", false, false);
    }

    public void RouteToError()
    {
        _navigationManager.NavigateTo("error", false, false);
    }

    public void RouteToUser()
    {
        _navigationManager.NavigateTo("user", false, false);
    }

    public void RouteToFedResumeUrl()
    {
    }

    public void Restart()
    {
    }
}
