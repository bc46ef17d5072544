/*
 * Holds the app's shared compile-time constants: module identifiers, status and label text, keys
 * for shared values, login result codes with their messages, and the addresses of the REST
 * endpoints. Every endpoint except the vehicle GPS template is built by prefixing HOST, so the
 * server base is set in one place. Many endpoints carry brace placeholders such as {shift} that
 * must be replaced before a request is sent. Others end in "=" or "/" so that a value can be
 * appended. These are C# const members, so their values are copied into the code that uses them
 * when that code is compiled.
 */
namespace WellaTor
{
    /// <summary>
    /// Has only const members, so they are read as AppConstants.NAME and no instance is ever
    /// needed.
    /// </summary>
    public class AppConstants
    {
        //VALORES FIJOS EN CODIGO
        public const string APP_NAME = "PHONE APP";
        public const string MODULE_VERSION = "2.5.6";
        public const string GRANTED = "Granted";
        /// <summary>
        /// Module identifiers are compared as exact strings. MODULE_COMEDOR and COMPLAINT_COMEDOR
        /// are both "COMEDOR", and MODULE_TRANSPORTE and COMPLAINT_TRANSPORTE are both
        /// "TRANSPORTE", so a string comparison cannot tell the module from the complaint type.
        /// </summary>
        public const string MODULE_NOMINA = "NOMINA";
        public const string MODULE_COMMENTS = "SUGERENCIAS";
        public const string MODULE_TRANSPORTE = "TRANSPORTE";
        public const string MODULE_MIINFORMACION = "MI_INFORMACION";
        public const string MODULE_NOTIFICACIONES = "NOTIFICACIONES";
        public const string MODULE_BUS_NOTIFICATIONS = "BUS_NOTIFICACIONES";
        public const string MODULE_COMEDOR = "COMEDOR";
        public const string MODULE_SERVICIOS = "RH_SERVICIOS";
        public const string CARD_CAL = "CARD_CALIMAX";
        public const string CARD_SAN = "CARD_SANTANDER";
        public const string MODULE_QUESTIONARY = "CUESTIONARIO";
        public const string MODULE_NEWS = "NOTICIAS";
        public const string TRIBU_MOD = "TRIBU";
        /// <summary>
        /// Contains an accented letter, and C# string equality is ordinal, so the unaccented
        /// spelling would not match.
        /// </summary>
        public const string HISTORICO = "Histórico";
        public const string RESPONSE_Q = "Responde el cuestionario";

        /// <summary>
        /// RH request status texts are uppercase Spanish with an accent in the first. They must
        /// match exactly wherever they are compared.
        /// </summary>
        public const string STATUS_RH_REQUEST_ENVIADO = "PETICIÓN REALIZADA";
        public const string STATUS_RH_REQUEST_EN_PROGRESO = "PASAR A RH";
        public const string COMENTARIOS_TRANSPORTE = "SUGERENCIAS/TRANSPORTE";
        public const string COMENTARIOS_COMEDOR = "SUGERENCIAS/COMEDOR";
        public const string COMPLAINT_COMEDOR = "COMEDOR";
        public const string COMPLAINT_TRANSPORTE = "TRANSPORTE";
        /// <summary>
        /// Has the same value as RH_MENU_FONACOT, so the two compare equal.
        /// </summary>
        public const string TIPO_SRV_FON = "FONACOT";

        public const string SUCCESS = "success";

        //WS Navixy
        public const string VEHICLE_GPS_LOCATION_WS = "https://api.navixy.com/v2/tracker/get_last_gps_point?hash={hash}&tracker_id={tracker_id}";

        //Status


        public const string RESERVADA = "reservada";
        /// <summary>
        /// Mixed case and a space, unlike most other values here, so matching is case-sensitive.
        /// </summary>
        public const string NO_PROCEDE = "No Procede";


        //Text Interphases
        public const string TERMS_CONDITIONS = "TERMS_CONDITIONS";
        public const string MENUGRAL = "MENUGRAL";


        /// <summary>
        /// Values are zero-padded to two digits: ST1 holds "ST01", so comparisons must use the
        /// padded form.
        /// </summary>
        public const string ST1 = "ST01";
        public const string ST2 = "ST02";
        public const string ST3 = "ST03";
        public const string ST4 = "ST04";
        public const string ST5 = "ST05";
        public const string ST6 = "ST06";


        /// <summary>
        /// "Si" is written without an accent, and a value that carries the accent will not compare
        /// equal to it.
        /// </summary>
        public const string NO = "No";
        public const string SI = "Si";

                public const string STANDARD = "STANDARD";
                public const string SHUTDOWN_TRAVEL = "SHUTDOWN_TRAVEL";


        /// <summary>
        /// Holds the scheme and an explicit port with no trailing slash. Every path appended below
        /// starts with "/", so joining them gives exactly one separator.
        /// </summary>
        public const string HOST = "https://employee-services.example:8443";

        public const string OK = "OK";
        /// <summary>
        /// Lowercase values, so any exact-case match against them fails on "Result" or "DATA".
        /// </summary>
        public const string RESULT = "result";
        public const string DATA = "data";

        public const string DEPARTMENT_RH = "RH";

        public const string ACTIVATION = "ACTIVATION";
        /// <summary>
        /// Both placeholders must be replaced before use. For example, substituting id 5 and shift
        /// 2 yields a path ending in GetRoutePoints?id=5&amp;shift=2.
        /// </summary>
        public const string GET_ROUTE_POINTS = HOST + "/api/RoutePoint/GetRoutePoints?id={id}&shift={shift}";//Puntos de ruta
        public const string GET_ROUTE = HOST + "/api/Route/GetRoute";//Rutas
        public const string GET_ROUTE_BYSHIFT = HOST + "/api/Route/GetRouteByShift?shift={shift}";//Rutas
        /// <summary>
        /// Has two placeholders, {shift} and {routeId}, and both must be replaced. A leftover brace
        /// would reach the server unchanged.
        /// </summary>
        public const string GET_ROUTE_DATA = HOST + "/api/Route/GetRouteData?shift={shift}&routeId={routeId}";//Informacion de ruta del Sifteo
        public const string SET_TRANSPREFERENCE = HOST + "/api/Route/SaveRoutePref";//Guardar preferencia ruta usuario
        public const string GET_ROUTE_POINT_BEGIN = HOST + "/api/Route/GetRoutePointBegin?shift={shift}";//Obtener Primer punto de Geolocacion de una ruta
        /// <summary>
        /// Ends in "complaintType=", so the value is appended directly. Appending COMPLAINT_COMEDOR
        /// gives "...?complaintType=COMEDOR".
        /// </summary>
        public const string GET_REASONS = HOST + "/api/Reasons/GetReasons?complaintType=";
        public const string GET_MENU_OF_DAY = HOST + "/api/WeeklyMenu/get";
        public const string GET_USER_CHECK = HOST + "/api/DinnerOrder/GetUserCheck?employeeId={employeeId}"; //Obtener si el usuario ya realizo pedido
        public const string GET_DRINKS = HOST + "/api/Drinks/GetDrinks";
        /// <summary>
        /// Ends in "/" so a path segment is appended instead of a query value.
        /// </summary>
        public const string GET_VEHICLES_IN_ROUTE = HOST + "/api/Vehicle/GetVehiclesInRoute/"; //Puntos de geolocalizacion por ruta y sifteo
        public const string GET_VEHICLES = HOST + "/api/Vehicle/GetVehicles/"; //Puntos de geolocalizacion por ruta
        public const string GET_VEHICLE_BYCODE = HOST + "/api/Vehicle/GetVehicleByCode?vehicleCode={vehicleCode}";

        /// <summary>
        /// The login endpoints carry no query placeholders or trailing value slot.
        /// </summary>
        public const string AUTHENTICATE_USER = HOST + "/api/Login/Authenticate"; //Autenticar usuario
        public const string CHANGE_FIRTS_PASSWORD = HOST + "/api/Login/ChangeFirstPassword";
        public const string CHANGE_PWS = HOST + "/api/Login/ChangePws"; //Cambiar Password
        public const string REGISTER_USER = HOST + "/api/Login/RegisterUser"; //Registrar usuario
        /// <summary>
        /// Only {type} needs replacing, and TERMS_CONDITIONS is one value that fits it.
        /// </summary>
        public const string GET_TERMS = HOST + "/api/Login/TermAndConditions?type={type}"; //Terminos y Condiciones
        public const string GET_DEVICE_ACTIVATION = HOST + "/api/Login/DeviceActivation";
        public const string VALIDATE_EMP_DATA = HOST + "/api/Login/ValidateEmpData";
        public const string GET_RHREQUEST_TYPE = HOST + "/api/RhRequest/GetRhRequestType"; //Tipos de rh request
        /// <summary>
        /// Ends in "employeeNum=", so the employee number is appended as it stands. GET_WORK_AREA
        /// and GET_EMPLOYEE_INFORMATION follow the same pattern.
        /// </summary>
        public const string GET_USER_RHREQUEST = HOST + "/api/RhRequest/GetUserRhRequest?employeeNum="; //Ultimo Rh request del user
        public const string POST_RH_REQUEST = HOST + "/api/RhRequest/PostRhRequest/"; //Envia RH Request
        public const string GET_WORK_AREA = HOST + "/api/Employee/GetWorkArea?employeeNum=" ; //Información de emp
        public const string GET_EMPLOYEE_INFORMATION = HOST + "/api/Employee/GetEmployeeInformation?employeeNum=";
        public const string SET_TOKEN_FIREBASE = HOST + "/api/Fire/SetTokenFireBase/";
        //Obtener token de navixy
        public const string GET_TRANSPORTATION_TOKEN = HOST + "/api/Common/GetPlatformTk";
        //Menu semanal
        public const string GET_WEEK_MENU = HOST + "/api/MenuWeekly/GetWeekMenu/";
        //Realizar pedido comida
        public const string SET_DINNER = HOST + "/api/DinnerOrder/SetDinner";
        public const string GET_PLANTS = HOST + "/api/Plant/GetPlants/"; //Obtener planta
        public const string GET_DINNER = HOST + "/api/Dinner/GetDinner/"; //Menú de comida
        /// <summary>
        /// The {dinner} placeholder is the only part that needs substitution.
        /// </summary>
        public const string GET_HORARY = HOST + "/api/Dinner/GetHorary?dinner={dinner}"; //Obtener horarios de platos
        public const string GET_DISH_TYPE = HOST + "/api/Dinner/GetDishType/"; //Menú por horario
        /// <summary>
        /// Has two placeholders. The date format the server expects is not fixed here.
        /// </summary>
        public const string GET_DINNER_BYDATE = HOST + "/api/Dinner/GetMenuByDate?employeeNum={employeeNum}&date={date}";
        //Creacion de solicitud
        public const string POST_COMPLAINT = HOST + "/api/ServiceComplaint/PostComplaint/";
        //Preguntas y Respuestas queja
        public const string GET_ANSWER_COMPLAINT = HOST + "/api/ServiceComplaint/GetAnswerComplaint?user={user}";
        /// <summary>
        /// The placeholder is {employee}, while the query key is employeeNum, so substitution must
        /// target {employee}. Replacing "{employeeNum}" would leave the brace in place.
        /// </summary>
        public const string SET_NAVIGATION = HOST + "/api/HistNav/HistNavUser?employeeNum={employee}&module={module}";
        public const string GET_INSTRUCTIONS = HOST + "/api/RhRequest/GetInstructions?inType={inType}";
        /// <summary>
        /// Needs both {date} and {shift} replaced, as in GET_DINNER_BYDATE.
        /// </summary>
        public const string GET_ROUTE_OF_DAY = HOST + "/api/RvConfig/GetRoutesOfDay?date={date}&shift={shift}";
        public const string GET_LIST_SHIFT = HOST + "/api/Shift/GetListShift/";
        public const string GET_ANSWER_DETAILS = HOST + "/api/ServiceComplaint/GetAnswerDetails?complaintId={complaintId}";
        //Dias y horario por USUARIO
        public const string GET_DAYS = HOST + "/api/AppointmentDay/Day";
        /// <summary>
        /// Three placeholders: {year}, {week} and {numDay}. For example, 2 substituted for {numDay}
        /// gives "numDay=2".
        /// </summary>
        public const string GET_HOURS = HOST + "/api/AppointmentHour/Hours?year={year}&week={week}&numDay={numDay}";
        public const string POST_REQUEST_SERVICE = HOST + "/api/RequestService/RequestService";
        public const string GET_MYREQUEST = HOST + "/api/MyRequest/GetUserServicesRequest?user={user}";
        /// <summary>
        /// Four placeholders. The employee slot is named {emp} even though the query key is
        /// employee, and the token travels in the query string.
        /// </summary>
        public const string GET_EMP_PIC = HOST + "/api/ExtPictureEmp/GetPictureEmployee?height={height}&width={width}&employee={emp}&token={token}";
        public const string GET_USER_PREFERENCES = HOST + "/api/Preference/Preference?employeeId={employeeId}";
        public const string POST_USER_PREFERENCES = HOST + "/api/Preference/Preference/";
        /// <summary>
        /// {inConf} selects which configuration is returned. GET_MENU_TOSHOW works the same way
        /// with {menuGrp}.
        /// </summary>
        public const string GET_PARAMS_CONF = HOST + "/api/Common/GetParametersConf?inConf={inConf}";
        public const string GET_PARAMS_CONFRHSYS = HOST + "/api/Common/GetStringFlagRhsys";
        public const string GET_MENU_TOSHOW = HOST + "/api/MenuApp/GetMenuConf?menuGrp={menuGrp}";
        public const string GET_ACS_TEMPERATURE = HOST + "/api/AcsTemperature/GetAcsTemperature?employeeNum={employeeNum}";
        public const string GET_ACS_MAX_MIN_TEMPERATURE = HOST + "/api/AcsTemperatureDay/GetAcsMaxMinTemperature?employeeNum={employeeNum}";
        /// <summary>
        /// Needs {employeeNum} and {date}. The other questionary GET endpoints take only
        /// {employeeNum}.
        /// </summary>
        public const string GET_QUESTIONARY = HOST + "/api/AcsQuestionaryVw/GetQuestionary?employeeNum={employeeNum}&date={date}";
        public const string POST_QUESTIONARY = HOST + "/api/AcsQuestionary/PostQuestionary";
        /// <summary>
        /// The three questionary POST endpoints differ only in their final path segment and take no
        /// placeholders.
        /// </summary>
        public const string POST_QUESTIONARY_BTYPE = HOST + "/api/AcsQuestionary/PostQuestionaryByType";
        public const string POST_QUESTIONARY_BTYPE_TWO = HOST + "/api/AcsQuestionary/PostQuestionaryByTypeTwo";
        public const string GET_USRHASQUESTIONARY = HOST + "/api/AcsQuestionaryVw/GetUsrHasQuestionary?employeeNum={employeeNum}";
        public const string GET_INI_MESSAGE = HOST + "/api/AcsQuestionaryVw/GetMessageIni";
        public const string GET_QUESTIONARY_VACATION = HOST + "/api/AcsQuestionaryVw/GetQuestionaryVacation?employeeNum={employeeNum}";
        public const string GET_USR_HAS_QUESTIONARY_BYRH = HOST + "/api/AcsQuestionaryVw/GetUsrHasQuestionaryByRhConf?employeeNum={employeeNum}";
        /// <summary>
        /// The notification GET endpoints take {employeeNum}, and the read-marking POST takes none.
        /// </summary>
        public const string GET_NOTIFICATION = HOST + "/api/NotificationVw/GetNotification?employeeNum={employeeNum}";
        public const string POST_NOTIFICATION_READ = HOST + "/api/NotificationVw/PostNotificationRead";
        public const string GET_COUNT_UNREAD = HOST + "/api/NotificationVw/GetCountUnRead?employeeNum={employeeNum}";
        public const string GET_NEWS = HOST + "/api/News/GetNews?user={user}";
        public const string SET_VIEW_COUNTER = HOST + "/api/News/SetViewCounter/";
        /// <summary>
        /// Two placeholders: {newsId} and {userId}.
        /// </summary>
        public const string GET_NEWS_INFO_EMP = HOST + "/api/News/GetNewsInfoEmp?newsId={newsId}&userId={userId}";
        /// <summary>
        /// Ends in "/" like GET_PLANTS and GET_LIST_SHIFT, so nothing is appended unless a segment
        /// is added.
        /// </summary>
        public const string GET_CLASIFIACTION = HOST + "/api/Clasification/GetClasifications/";
        //Nomina
        public const string GET_PAYROLL_DEDUCTION = HOST + "/api/PayRoll/GetPayRollDeductions?employee={employee}";
        /// <summary>
        /// Needs {employee} and {hdrid} replaced. GET_PAYROLL_DEDUCTION needs only {employee}.
        /// </summary>
        public const string GET_PAYROLL_FOOD_DEDUCTION = HOST + "/api/PayRoll/GetDiscountFood?employee={employee}&hdrid={hdrid}";
        //Imagenes Comida
        public const string GET_FOOD_IMAGE = HOST + "/api/ImageServe/GetImageDinner?fileName=";
        /// <summary>
        /// A bare file name, not a URL.
        /// </summary>
        public const string DEFAULT_JPG = "defaultimage.jpg";
        public const string GET_NEWS_IMAGE = HOST + "/api/ImageServe/GetImageNews?fileName=";
        /// <summary>
        /// Both tracking endpoints take only {tckId}.
        /// </summary>
        public const string GET_ROUTE_TCK = HOST + "/api/Tck/GetRouteTck?tckId={tckId}";
        public const string GET_COORDS_TCK = HOST + "/api/Tck/GetCoordsTck?tckId={tckId}";
   
        //Escala de servicio
        public const string GET_SERVICE_OPTIONS = HOST + "/api/Rating/GetServiceOptions?serviceType={serviceType}";
        public const string POST_RATING = HOST + "/api/Rating/PostRating";
        public const string GET_PENDING_RATING = HOST + "/api/Rating/GetPendingRate?employeeId={employeeId}";

        //Login
        public const string USUARIO_ACTIVO = "A";
        public const string USUARIO_INACTIVO = "B";

        /// <summary>
        /// Integer blocked flag: 1 means blocked, 0 means unblocked.
        /// </summary>
        public const int USUARIO_BLOCKEADO = 1;
        public const int USUARIO_DESBLOQUEADO = 0;

        /// <summary>
        /// Each login outcome pairs a message with an integer code: 100 wrong credentials, 101
        /// inactive, 102 password change needed, 104 blocked.
        /// </summary>
        public const string USR_INACTIVO = "Acceso denegado, usuario inactivo";
        public const int USR_INACTIVO_INT = 101;


        public const string USR_BLOCK = "Usuario bloqueado, pasar a RH para activacion";
        public const int USR_BLOCK_INT = 104;

        public const string WRONG_CREDENTIALS = "Usuario o password incorrectos";
        public const int WRONG_CREDENTIALS_INT = 100;

        public const string CHANGE_PASSWORD = "Es necesario actualizar password";
        public const int CHANGE_PASSWORD_INT = 102;

        /// <summary>
        /// Spanish message text, unlike the English ERR_CON_LAYER below.
        /// </summary>
        public const string ERR_LOG_NAVIGATION = "Error al registrar navigacion";

        //Informacion de error
        public const string ERR_CON_LAYER = "Error http status code";

        /// <summary>
        /// ERR_API_CALL and ERR_DATA_LAYER differ only slightly in wording, so tell them apart by
        /// which constant is used, not by reading the text.
        /// </summary>
        public const string ERR_API_CALL = "Hubo un incoveniente accesando a la información.";
        public const string ERR_DATA_LAYER = "Hubo un incoveniente en el acceso a la información.";
        /// <summary>
        /// Spanish user-facing message about lost connectivity.
        /// </summary>
        public const string ERR_WEB = "Se ha perdido la conexión a internet, verifique e intente de nuevo.";


        //DATOS DE INFORMACION COMPARTIDA
        public const string DEVICE_ID = "deviceID";

        public const string ROUTE_ID = "routeID";
        public const string ROUTE_DESC = "routeDesc";
        public const string VEHICLE_ID = "vehicleID";
        public const string SHIFT_ID = "shiftID";

        public const string FAVORITE_FOOD = "favoriteFood";

        //Horario
        public const string HORARIOS_ROUTE = "HORARIOS_LABEL";
        public const string HORARIOS_SHIFT = "HORARIOS_SHIFT";
        /// <summary>
        /// Meal period identifiers.
        /// </summary>
        public const string DESAYUNO = "DESAYUNO";
        public const string COMIDA = "COMIDA";
        public const string OPCIONES = "OPCIONES";

        /// <summary>
        /// Dish category identifiers. PARRILLA holds the plural "PARRILLAS".
        /// </summary>
        public const string CHEFF = "CHEFF";
        public const string ESPECIAL = "ESPECIAL";
        public const string LIGHT = "LIGHT";
        public const string ENSALADA = "ENSALADA";
        public const string PARRILLA = "PARRILLAS";

        //Imagenes del menu (thumbs up, like, etc.)
        public const string THUMBS_UP = "LIKEIT";
        public const string THUMBS_DOWN = "UNLIKEIT";

        //Desde donde viene
        public const string VIEW = "VIEW";

        //Valores de menu
        public const string TODOS = "TODOS";
        public const string RH_MENU = "RH_MENU";
        public const string RH_MENU_FONACOT = "FONACOT";
        public const string QUESTIONARIES = "QUESTIONARIES";

        /// <summary>
        /// The two negative prompts, CALIF_PLATILLO_NEG and CALIF_SERVICE_NEG, hold identical text,
        /// so comparing them cannot reveal which step produced them.
        /// </summary>
        public const string CALIF_PLATILLO_POS = "¿Como estuvo tu platillo?";
        public const string CALIF_PLATILLO_NEG = "¿Que estuvo tu mal?";
        
        public const string CALIF_SERVICE_POS = "¿Como estuvo el servicio?";

        public const string CALIF_SERVICE_NEG = "¿Que estuvo tu mal?";

        /// <summary>
        /// Step numbers start at 1: the food step is 1 and the service step is 2.
        /// </summary>
        public const int STEP_ONE_FOOD = 1;
        public const int STEP_TWO_SERVICE = 2;

        /// <summary>
        /// Uppercase identifiers "FOOD" and "SERVICE".
        /// </summary>
        public const string FOOD_SERVICE = "FOOD";
        public const string SERVICE= "SERVICE";

        /// <summary>
        /// Button label text.
        /// </summary>
        public const string BTN_FEEDBACK_LEGEND = "Finalizar";


    }
}
