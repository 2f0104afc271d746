public delegate void ScreenSetupConfirmationDelegate();
