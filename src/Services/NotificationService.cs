/*
 * Broadcasts user notifications through one static event. Each Show method builds a message from
 * the given title and text, adds a fixed icon and hex background color for its level, and raises
 * the event. When no handler is attached, a call does nothing.
 */
using ObvoTix.Models;
using System;

namespace ObvoTix.Services;

public static class NotificationService
{
    /// <summary>
    /// Static, so handlers stay attached for the life of the process until removed; Invoke runs
    /// them synchronously on the thread that called Show.
    /// </summary>
    public static event Action<NotificationMessage>? OnNotification;

    public static void ShowSuccess(string title, string message)
    {
        OnNotification?.Invoke(new NotificationMessage 
        { 
            Title = title, 
            Message = message, 
            Icon = "✓", 
            Background = "#10B981" 
        });
    }

    public static void ShowInfo(string title, string message)
    {
        OnNotification?.Invoke(new NotificationMessage 
        { 
            Title = title, 
            Message = message, 
            Icon = "ℹ", 
            Background = "#2563EB" 
        });
    }

    public static void ShowWarning(string title, string message)
    {
        OnNotification?.Invoke(new NotificationMessage 
        { 
            Title = title, 
            Message = message, 
            Icon = "⚠", 
            Background = "#F59E0B" 
        });
    }

    public static void ShowError(string title, string message)
    {
        OnNotification?.Invoke(new NotificationMessage 
        { 
            Title = title, 
            Message = message, 
            Icon = "✕", 
            Background = "#EF4444" 
        });
    }
}
