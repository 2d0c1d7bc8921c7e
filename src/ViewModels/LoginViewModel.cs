/*
 * Checks a username and password against active users and exposes an error message for the login
 * view. On success it returns the matching user; otherwise it returns null with ErrorMessage set.
 */
using System;
using System.Linq;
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
                // The salt is in the stored hash, so the user is found by name and then checked.
                var user = db.Usuarios.FirstOrDefault(u => u.Username.ToLower() == username.Trim().ToLower() && u.Activo);
                if (user != null && user.VerificarPassword(password))
                {
                    return user;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Error al acceder a la base de datos: " + ex.Message;
                return null;
            }

            // An unknown user and a wrong password produce the same message.
            ErrorMessage = "Usuario o contraseña incorrectos.";
            return null;
        }
    }
}
