namespace Acr.UserDialogs { }
