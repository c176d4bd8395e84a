using SQLite;
using RALROZA.Common;
using System;
using System.ComponentModel.DataAnnotations;
using RALROZA.Model.Attributes;
using System.Diagnostics;
using Utility;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class Activity : IActivity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        //Id of the user that performed the activity
        public int UserId { get; set; }



        //Id of the zip file/reference id
        public string _titleRef { get; set; }

        [Ignore]
        public Guid TitleRef
        {
            get { return Guid.Parse(_titleRef); }
            set { _titleRef = value.ToString(); }
        }


        //The date the session started UTC
        [SpecifyDateTimeAttribute(DateTimeKind.Utc)]
        public DateTime StartTime { get; set; }

        //The duration of the session in ms
        public int Duration { get; set; }

        public string IPAddr { get; set; }


        public Activity() : this(0, Guid.Empty, default(DateTime), 0, null) { }

        public Activity(int userId, Guid titleRef, DateTime startTime, int duration, string ipAddr)
        {
            UserId = userId;
            TitleRef = titleRef;
            StartTime = startTime;
            Duration = duration;
            IPAddr = ipAddr;
        }
    }
}
