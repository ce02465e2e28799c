/*
 * Bindable login state for the current user: display name, photo, login flag and a remaining
 * package day count from which VIP status is derived.
 */
using Newtonsoft.Json.Linq;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.ViewModels
{
    public class LoginInfo:BindableBase
    {
        private string nickname ="登录";
        public string Nickname
        {
            get => nickname;
            set => SetProperty(ref nickname, value);
        }

        private string userPhoto;
        public string UserPhoto
        {
            get => userPhoto;
            set => SetProperty(ref userPhoto, value);
        }
        private int? packDay;
        public int? PackDay
        {
            get => packDay;
            set
            {
                SetProperty(ref packDay, value);
                // IsVip has no backing field and is computed from PackDay, so its change has to be
                // announced here by hand.
                this.RaisePropertyChanged(nameof(IsVip));
            }
        }

        private bool isLogin;
        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }

        public bool IsVip
        {
            // A null PackDay or a count of zero or less gives false; for example PackDay 3 gives
            // true and PackDay 0 gives false.
            get
            {
                if (PackDay.HasValue)
                {
                    return PackDay.Value > 0;
                }

                return false;
            }
        }

    }
}
