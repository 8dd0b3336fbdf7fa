-- Schema of the UAT database (PostgreSQL). Names are unquoted, as the ServerCore's SQL writes them.
-- Text is citext: it compares and sorts without regard to case, as in Access.

CREATE EXTENSION IF NOT EXISTS citext;

CREATE TABLE GROUPS (
    GROUP_ID            citext PRIMARY KEY,
    GROUP_NAME          citext NOT NULL,
    GROUP_TYPE          citext NOT NULL
);

CREATE TABLE PRINTER (
    MAC_ADDRESS         citext PRIMARY KEY,
    PRINTER_NAME        citext,
    PRINTER_MODEL       citext,
    PRINTER_IP          citext,
    DOWNLOAD_STATUS     integer DEFAULT 0,
    CAN_DOWNLOAD        boolean DEFAULT false,
    LAST_JOB_DATE       timestamp,
    LAST_DOWNLOAD_DATE  timestamp
);

CREATE TABLE PRINTER_GROUP (
    GROUP_ID            citext,
    MAC_ADDRESS         citext,
    IS_MODEL_GROUP      boolean DEFAULT false,
    PRIMARY KEY (GROUP_ID, MAC_ADDRESS)
);

CREATE TABLE USERS (
    USER_NAME           citext PRIMARY KEY
);

CREATE TABLE USER_GROUP (
    GROUP_ID            citext,
    USER_NAME           citext,
    PRIMARY KEY (GROUP_ID, USER_NAME)
);

CREATE TABLE JOB_ACC_TABLE (
    MAC_ADDRESS                 citext,
    PRINTER_MODEL               citext,
    CT_CONSU_NAME               citext,
    JAT_PROTOCOL                citext,
    USER_NAME                   citext,
    JAT_FILE_NAME               citext,
    JAT_JOB_NAME                citext,
    JAT_HOST_NAME               citext,
    JAT_SHEETS_PRINTED          integer DEFAULT 0,
    JAT_SIDES_PRINTED           integer DEFAULT 0,
    JAT_START_TIME              timestamp,
    JAT_END_TIME                timestamp,
    JAT_MEDIA_TYPE              citext,
    JAT_CUSTOM_TYPE             citext,
    JAT_MEDIA_SIZE              citext,
    JAT_HI_CAP_CYAN_USED        double precision DEFAULT 0,
    JAT_HI_CAP_MAGENTA_USED     double precision DEFAULT 0,
    JAT_HI_CAP_YELLOW_USED      double precision DEFAULT 0,
    JAT_HI_CAP_BLACK_USED       double precision DEFAULT 0,
    JAT_HI_CAP_MAINT_KIT_USED   double precision DEFAULT 0,
    JAT_STD_CYAN_USED           double precision DEFAULT 0,
    JAT_STD_MAGENTA_USED        double precision DEFAULT 0,
    JAT_STD_YELLOW_USED         double precision DEFAULT 0,
    JAT_STD_BLACK_USED          double precision DEFAULT 0,
    JAT_STD_MAINT_KIT_USED      double precision DEFAULT 0,
    JAT_STAPLES_USED            double precision DEFAULT 0,
    JAT_MEDIA_COST              double precision DEFAULT 0,
    JAT_TOTAL_JOB_COST          double precision DEFAULT 0
);

CREATE TABLE COST_TABLE (
    PRINTER_MODEL       citext,
    CT_CONSU_NAME       citext,
    CT_CONSU_IS_MEDIA   boolean DEFAULT false,
    CT_BASEMEDIA_TYPE   citext,
    CT_EFFECTIVE_DATE   timestamp,
    CT_QNTY             integer DEFAULT 0,
    CT_COST             double precision DEFAULT 0,
    PRIMARY KEY (PRINTER_MODEL, CT_CONSU_NAME)
);

CREATE TABLE CAPACITY_CONSTANT (
    PRINTER_MODEL       citext,
    CC_CONSU_NAME       citext,
    CT_CONSU_IS_MEDIA   boolean DEFAULT false,
    CC_CAPACITY         double precision DEFAULT 0,
    PRIMARY KEY (PRINTER_MODEL, CC_CONSU_NAME)
);

CREATE TABLE NON_CONSUMABLE_COST (
    MAC_ADDRESS         citext,
    NC_COST_NAME        citext,
    NC_COST             double precision DEFAULT 0,
    NC_INCURRED_DATE    timestamp
);

-- Access's DATEPART for the part the ServerCore asks for: 'w', the weekday, 1 = Sunday ... 7 = Saturday.
CREATE FUNCTION DATEPART(part text, value timestamp) RETURNS integer AS $$
    SELECT CASE WHEN part = 'w' THEN EXTRACT(DOW FROM value)::integer + 1 END;
$$ LANGUAGE SQL IMMUTABLE;
