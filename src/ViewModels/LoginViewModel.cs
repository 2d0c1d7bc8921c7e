using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZalmeTro.Data;
using ZalmeTro.Models;

namespace ZalmeTro.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private string _username = string.Empty;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        private string _errorMessage = string.Empty;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public Usuario? Autenticar(string username, string password)
        {
            try
            {
                using var db = new AppDbContext();
                using var sha = SHA256.Create();
                var passHash = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));

                var user = db.Usuarios.FirstOrDefault(u => u.Username.ToLower() == username.Trim().ToLower() && u.PasswordHash == passHash && u.Activo);
                if (user != null)
                {
                    return user;
                }
            }
            catch { }

            ErrorMessage = "Usuario o contraseña incorrectos.";
            return null;
        }
    }
}
