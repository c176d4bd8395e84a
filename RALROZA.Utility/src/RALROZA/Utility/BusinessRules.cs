namespace RALROZA.Utility
{
    /// <summary>
    /// This class represents a singleton that defines common business rule constants.
    /// </summary>
    public class BusinessRules
    {
        #region Constants
        /// <summary>
        /// Minimum length of a password.
        /// </summary>
        public const int MinPasswordLength = 8;

        /// <summary>
        /// Maximum length of a password.
        /// </summary>
        public const int MaxPasswordLength = 50;

        /// <summary>
        /// Minimum length of a user name.
        /// </summary>
        public const int MinUserNameLength = 8;

        /// <summary>
        /// Maximum length of a user name.
        /// </summary>
        public const int MaxUserNameLength = 100;

        /// <summary>
        /// Minimum length of a display name.
        /// </summary>
        public const int MinDisplayNameLength = 2;

        /// <summary>
        /// Maximum length of a display name.
        /// </summary>
        public const int MaxDisplayNameLength = 50;

        /// <summary>
        /// Minimum length of a security question answer.
        /// </summary>
        public const int MinSecurityQuestionAnswerLength = 2;

        /// <summary>
        /// Maximum length of a security question answer.
        /// </summary>
        public const int MaxSecurityQuestionAnswerLength = 50;


        #endregion

        #region Instance
        /// <summary>
        /// Business Rules singleton, contains a private instance of the class.
        /// </summary>
        private static BusinessRules _instance;

        /// <summary>
        /// Prevents creation of instances outside of the singleton accessor.
        /// </summary>
        private BusinessRules()
        {
        }

        /// <summary>
        /// Business Rules singleton, ensures only one instance of this class
        /// is created.
        /// </summary>
        public static BusinessRules Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BusinessRules();
                }
                return _instance;
            }
        }
        #endregion
        #region Rgxs

        public static string PasswordRegex
        {
            get
            {
                return "(?=^.{" + MinPasswordLength.ToString() + "," + MaxPasswordLength.ToString()
                        + "}$)(?=^[0-9a-zA-z!@#^_\\.,:`~\"]*[0-9][0-9a-zA-z!@#^_\\.,:`~\"]*$)(?=^[0-9a-zA-z!@#^_\\.,:`~\"]*[a-z][0-9a-zA-z!@#^_\\.,:`~\"]*$)(?=^[0-9a-zA-z!@#^_\\.,:`~\"]*[A-Z][0-9a-zA-z!@#^_\\.,:`~\"]*$).+";
            }
        }

        /// <summary>
        /// Email Address Regular Expression
        /// --------- Defined as follows ---------
        /// Should be formatted like expected email addresses and at least one period
        /// '^' means start at the beginning
        /// '[' indicates a character class
        /// ']' indicates the end of a character class
        /// '_' is an allowable character
        /// '.' indicates any character
        /// '\.' indicates a period (a literal period) is allowable
        /// a-zA-Z0-9 are case-insensitive characters in the ranges
        /// \- allows '-' character
        /// '*' indicates 0 or more, the item preceding is repeatable
        /// '+' does same as above, but enforces at least one repeat
        /// '@' is the '@' sign
        /// '$' indicates ending the line with this character 
        /// {2,25} indicates that the item before should between 2 and 25 times and that there is a top level domain
        /// {length} indicates the number of characters allowable in capture group
        /// </summary>
        public static string EmailRegex
        {
            get
            {
                return "^[_a-zA-Z0-9\\-']+(\\.[_a-zA-Z0-9\\-']+)*@[_a-zA-Z0-9\\-]+(\\.[_a-zA-Z0-9\\-]+)*(\\.[\\-a-zA-Z0-9]{2,25})$";
            }
        }

        /// <summary>
        /// Username Regular Expression
        /// --------- Defined as follows ---------
        /// '^' means start at the beginning
        /// '[' indicates a character class
        /// ']' indicates the end of a character class
        /// 0-9a-z are lower-case, case-insensitive characters in the ranges
        /// !@#^_\.,:` are special characters listed
        /// '+' does same as above, but enforces at least one repeat
        /// '$' indicates ending the line with this character 
        /// </summary>
        public static string UserNameRegex
        {
            get
            {
                return "(?=^.{" + MinUserNameLength.ToString() + "," + MaxUserNameLength + "}$)^[0-9a-zA-z!\\-@#\\^_\\.,:`~']+$";
            }
        }

        /// <summary>
        /// Display Name Regular Expression
        /// --------- Defined as follows ---------
        /// Must be letters, numbers, whitespace, and these characters: ~!@#$%^*.-,:
        /// '^' means start at the beginning
        /// '[]' indicates a character class
        /// 'w' indicates any letter, any number, any whitesapce character
        /// '{min}' followed by '{max}'
        /// '$' indicates ending the line with this character 
        /// </summary>
        public static string DisplayNameRegex
        {
            get
            {
                return "^[\\w ~!@#\\$%\\^\\*\\.\\-,:]{" + MinDisplayNameLength.ToString() + "," + MaxDisplayNameLength.ToString() + "}$";
            }
        }
        /// <summary>
        /// A component of Display Name Regular Expression (See DisplayNameRegex)
        /// </summary>
        public static string DisplayNameCharactersRegex
        {
            get { return "^[\\w ~!@#\\$%\\^\\*\\.\\-,:]*$"; }
        }
        /// <summary>
        /// Security Question Answer Regular Expression.
        /// --------- Defined as follows ---------
        /// Should be 2-50 combination of the following alphanumeirc characters:
        ///		0-9     Numbers
        ///		a-z     Lower cased letters
        /// '^' means start at the beginning
        /// '[' indicates a character class
        /// ']' indicates the end of a character class
        /// 0-9a-z are lower-case, case-insensitive characters in the ranges
        /// !@#^_\.,:` are special characters listed
        /// {min,max} indicates a minimum and maximum number of repeatable characters
        /// '+' does same as above, but enforces at least one repeat
        /// '$' indicates ending the line with this character 
        /// </summary>
        public static string SecurityQuestionAnswerRegex
        {
            get
            {
                return "^[0-9a-zA-Z!\\-@#^_\\.,:`~\" ]{" + MinSecurityQuestionAnswerLength.ToString() + "," + MaxSecurityQuestionAnswerLength.ToString() + "}$";
            }
        }



        /// <summary>
        /// Date regex for matching a date in the mm/dd/yyyy format.
        /// </summary>
        public static string DateRegex
        {
            get { return "^(0?[1-9]|1[012])[- /.](0?[1-9]|[12][0-9]|3[01])[- /.](19|20)\\d\\d$"; }
        }
        /// <summary>
        /// Contains lower case letter, upper case letter, number.
        /// Will match true if a string contains at least a combination of a lower case letter, upper case letter, and a number.
        /// </summary>
        public static string ContainsUpperLowerNumberRegex
        {
            get { return "(?=.*\\d+)(?=.*[a-z]+)(?=.*[A-Z]+).+"; }
        }
        /// <summary>
        /// Contains SQL Injection.
        /// Will match true if a string contains a SQL Injection pattern.
        /// </summary>
        public static string ContainsSQLInjectionRegex
        {
            get { return @"\sor\s|[,\'\|\""\;\(\)\[\]%=+]|--|\/\*|\*\/"; }
        }

        #region Getters

        /// <summary>
        /// Returns the Password Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetPasswordRegex()
        {
            return BusinessRules.PasswordRegex;
        }

        /// <summary>
        /// Returns the Email Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetEmailRegex()
        {
            return BusinessRules.EmailRegex;
        }

        /// <summary>
        /// Returns the User Name Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetUserNameRegex()
        {
            return BusinessRules.UserNameRegex;
        }

        /// <summary>
        /// Returns the Display Name Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetDisplayNameRegex()
        {
            return BusinessRules.DisplayNameRegex;
        }

        /// <summary>
        /// Returns the Display Name Character Check Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetDisplayNameCharactersRegex()
        {
            return BusinessRules.DisplayNameCharactersRegex;
        }

        /// <summary>
        /// Returns the Security Question Answer Regular Expression.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetSecurityQuestionAnswerRegex()
        {
            return BusinessRules.SecurityQuestionAnswerRegex;
        }

        /// <summary>
        /// Date regex for matching a date in the mm/dd/yyyy format.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetDateRegex() { return BusinessRules.DateRegex; }

        /// <summary>
        /// Contains lower case letter, upper case letter, number.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetContainsUpperLowerNumberRegex() { return BusinessRules.ContainsUpperLowerNumberRegex; }

        /// <summary>
        /// Contains SQL Injection.
        /// </summary>
        /// <returns>string for regex expression</returns>
        public string GetContainsSQLInjectionRegex() { return BusinessRules.ContainsSQLInjectionRegex; }
        
        /// <summary>
        /// Retrieves the minimum password length.
        /// </summary>
        /// <returns>the minimum length of a password.</returns>
        public int GetMinPasswordLength()
        {
            return BusinessRules.MinPasswordLength;
        }

        /// <summary>
        /// Retrieves the maximum password length.
        /// </summary>
        /// <returns>the maximum length of a password.</returns>
        public int GetMaxPasswordLength()
        {
            return BusinessRules.MaxPasswordLength;
        }

        /// <summary>
        /// Retrieves the minimum username length.
        /// </summary>
        /// <returns>The minimum length of a username.</returns>
        public int GetMinUserNameLength()
        {
            return BusinessRules.MinUserNameLength;
        }

        /// <summary>
        /// Retrieves the maximum username length.
        /// </summary>
        /// <returns>The maximum length of a username.</returns>
        public int GetMaxUserNameLength()
        {
            return BusinessRules.MaxUserNameLength;
        }

        public int GetMinDisplayNameLength()
        {
            return BusinessRules.MinDisplayNameLength;
        }

        public int GetMaxDisplayNameLength()
        {
            return BusinessRules.MaxDisplayNameLength;
        }

        public int GetMinSecurityQuestionAnswerLength()
        {
            return BusinessRules.MinSecurityQuestionAnswerLength;
        }

        public int GetMaxSecurityQuestionAnswerLength()
        {
            return BusinessRules.MaxSecurityQuestionAnswerLength;
        }
        #endregion
        #endregion
    }
}
